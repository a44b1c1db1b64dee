/*
 * Windows Forms helpers for reading and setting a control's vertical scroll position, and for
 * finding, restoring and killing external processes. The scroll helpers send custom messages to
 * the control and then look among its direct children for a VScrollBar, whose Value takes
 * precedence. Processes are found by name and main window title.
 */
using System;
using Talnelio.Common.Interop.WinApi;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

namespace Talnelio.Common.SPS2007LicenseService
{
    public class WindowsUtils
    {
        /// <summary>
        /// Both values are above WM_USER (1024), so what they do depends on the receiving window's
        /// handler.
        /// </summary>
        private const int WM_VSCROLL_LOCATION = 1245;
        private const int WM_SET_VSCROLL_LOCATION = 1246;
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_RESTORE = 0xF120;

        public static Point GetVerticalScrollerLocation(Control parentControl)
        {
            Point result = new Point();            
            POINT point = new POINT();
            // With no child controls, no message is sent and (0,0) is returned.
            if (parentControl.Controls.Count > 0)
            {
                User32Dll.SendMessage(parentControl.Handle, (IntPtr)WM_VSCROLL_LOCATION, IntPtr.Zero, ref point);
                result.Y = point.y;
                result.X = point.x;
                // The first direct VScrollBar child, if there is one, replaces the message result
                // entirely, with X set to 0.
                foreach(Control control in parentControl.Controls)
                {
                    if(control is VScrollBar)
                    {
                        result = new Point(0, ((VScrollBar)control).Value);
                        break;
                    }
                }
            }
            return result;
        }

        public static void SetVerticalScrollerLocation(Control parentControl, Point scrollerLocation)
        {            
            POINT point = new POINT();
            if (parentControl.Controls.Count > 0)
            {
                // The message carries an empty POINT; the position itself is applied only through
                // a child VScrollBar below.
                User32Dll.SendMessage(parentControl.Handle, (IntPtr)WM_SET_VSCROLL_LOCATION, IntPtr.Zero, ref point);
                point = new POINT();
                point.y = 0;
                point.x = 0;
                foreach (Control control in parentControl.Controls)
                {
                    // Only Y is used; setting VScrollBar.Value outside Minimum to Maximum throws
                    // ArgumentOutOfRangeException.
                    if (control is VScrollBar)
                    {
                        ((VScrollBar)control).Value = scrollerLocation.Y;
                        break;
                    }
                }
            }
        }

        public static void ClickOnVerticlScroller(Control parentControl)
        {
            // Redraws the control, then focuses its first direct VScrollBar child, if any.
            parentControl.Refresh();
            foreach (Control control in parentControl.Controls)
            {
                if (control is VScrollBar)
                {
                    control.Focus();
                    break;
                }
            }
        }

        /// <summary>
        /// Shows the process frontview
        /// </summary>
        public static void ShowProcess(Process consoleProcess)
        {
            // WM_SYSCOMMAND with SC_RESTORE returns a minimized or maximized window to normal
            // size; MainWindowHandle is zero when the process has no main window.
            User32Dll.SendMessage(consoleProcess.MainWindowHandle, (IntPtr)WM_SYSCOMMAND, (IntPtr)SC_RESTORE, IntPtr.Zero);
        }       

        /// <summary>
        /// Gets the process by name and window title.
        /// </summary>
        public static System.Diagnostics.Process GetProcess(string processName,string processMainWindowTitle)
        {
            Process consoleProcess=null;
            Process[] processes = Process.GetProcesses();
            for (int index=0; index < processes.Length; index++)
            {
                // Both comparisons ignore case. The first match in GetProcesses order wins, and
                // null is returned when nothing matches.
                if((String.Compare(processes[index].ProcessName,processName,true) == 0)
                &&(String.Compare(processes[index].MainWindowTitle,processMainWindowTitle,true) == 0))
                {
                    consoleProcess=processes[index];
                    break;
                }
            }
            return consoleProcess;
        }
        

        public static void DisposeOfProcess(Process process)
        {
            if(process == null)
                return;
            // Kill does not wait for the process to exit; a null process is ignored.
            process.Kill();   
        }

    }
}
