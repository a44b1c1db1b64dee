using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Unity;

namespace Talnelio.Common
{
    /// <summary>
    /// The PopupBlocker class will look for all popups that are specified in the winToButton dictionary and 
    /// send each popup it finds a close command.
    /// </summary>
    public class PopupBlocker
    {
        #region Members

        /// <summary>
        /// Sent with WM_SYSCOMMAND, this command asks the window to close as if its close box were
        /// used.
        /// </summary>
        private const uint WM_SYSCOMMAND = 0x0112;
        private const int SC_CLOSE = 0xF060;

        /// <summary>
        /// Each key is passed as the first FindWindow argument and each list entry as the second,
        /// so every pair is checked on each pass.
        /// </summary>
        private readonly IDictionary<String, List<String>> winToButton;
        private bool stopSignaled;
        private Thread watchDog;

        #endregion

        #region Constructors

        /// <param name="winToButton">A dictionary where the key is the popup window title as string and the value containing a list of buttons that 
        /// will be pressed to block the popup.</param>
        public PopupBlocker(IDictionary<String, List<String>> winToButton)
        {
            if (winToButton == null)
                throw new ArgumentNullException("winToButton");

            this.winToButton = winToButton;
        }

        #endregion

        #region Methodes

        public void Start()
        {
            // The flag is set while running, so a second Start call does nothing until Stop has
            // run.
            if (stopSignaled == false)
            {
                this.watchDog = new Thread(CheckIfAllow)
                                    {
                                        CurrentCulture =
                                            CultureInfo.
                                            InvariantCulture,
                                        Name = "PopupBlockerThread"
                                    };
                this.stopSignaled = true;
                this.watchDog.Start();
            }
        }

        public void Stop()
        {
            // Returns early when never started or already stopped, so Stop can be called more than
            // once.
            if (this.watchDog == null || stopSignaled == false) return;
            lock (this.watchDog)
            {
                this.stopSignaled = false;
                // Gives the watch loop a short time to see the cleared flag and exit before Abort
                // is used.
                Thread.Sleep(100);
                if (watchDog.IsAlive)
                    watchDog.Abort();
                watchDog = null;
            }
        }

        private void CheckIfAllow()
        {
            // The loop ends when either the thread reference is cleared or the flag is cleared by
            // Stop.
            while (this.watchDog != null && stopSignaled != false)
            {
                var sleeptime = 500;
                Thread.Sleep(sleeptime);

                // Checked again after the sleep because Stop may have run while this thread was
                // asleep.
                if (this.watchDog == null || stopSignaled == false)
                    break;

                // Locks the same object as Stop, so Stop waits until a full pass over the
                // dictionary is done.
                lock (this.watchDog)
                {
                    foreach (var pair in this.winToButton)
                    {
                        for (var i = 0; i < pair.Value.Count; i++)
                        {
                            int window;
                            try
                            {
                                window = ComAllowWindow.FindWindow(pair.Key, pair.Value[i]);
                            }
                            catch (EntryPointNotFoundException)
                            {
                                // No user32 window functions (Mono): there are no native popups to close.
                                return;
                            }
                            // Only a positive handle that still names a live window is sent the
                            // close message.
                            if (window > 0 && ComAllowWindow.IsWindow(window))
                            {
                                // PostMessage queues the command and returns at once, so a popup
                                // that ignores it is posted to again on the next pass, every 500
                                // ms.
                                ComAllowWindow.PostMessage(window, WM_SYSCOMMAND, SC_CLOSE, 0);
                            }

                        }
                    }
                }
            }
        }
        #endregion
    }
}
