/*
 * Pairs a form's window state with its bounding rectangle as one serializable value, which the
 * constructor fills in a single call.
 */
using System;
using System.Web;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Drawing;

namespace Talnelio.Common
{
    [Serializable]
    public class WindowLocation
    {       
        public FormWindowState State;
        /// <summary>
        /// Both fields are public, so callers can change either one after construction.
        /// </summary>
        public Rectangle Bounds;

        public WindowLocation(FormWindowState state, Rectangle bounds)
        {
            Bounds = bounds;
            State = state;
        }
    }
}
