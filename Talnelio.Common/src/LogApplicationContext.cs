/*
 * Flushes the shared Log queue in the background while a wrapped application context runs, and
 * once more when it ends. The constructor starts a one-shot timer whose handler processes queued
 * Log messages and then re-arms itself. Shutdown runs through OnMainFormClosed or Dispose,
 * whichever comes first. Both take the sync lock and use disposedValue so the stop, dispose and
 * final ProcessQueue happen once, and the timer handler never re-arms a disposed timer.
 */
namespace Talnelio.Common
{
    using System;
    using System.Windows.Forms;
    using System.Threading;
    using System.Timers;

    /// <summary>
    /// A context class for watching logging messages
    /// </summary>
    public class LogApplicationContext : ApplicationContext
    {
        /// <summary>
        /// Initializes a new instance of the LogApplicationContext class
        /// </summary>
        /// <param name="context">the application context used by the application</param>
        public LogApplicationContext(ApplicationContext context)
        {
            PreInit();

            // With a 250 ms interval and AutoReset off, the next interval starts only after the
            // handler has re-armed the timer, so handler runs never overlap.
            this.timerLogger = new System.Timers.Timer(250);
            this.timerLogger.AutoReset = false;
            this.timerLogger.Elapsed += new ElapsedEventHandler(this.OnTimerLoggingElapsed);
            this.timerLogger.Start();

            this.applicationContext = context;

            if (this.applicationContext != null)
            {
                // Copying the wrapped context's main form means closing that form reaches
                // OnMainFormClosed here. When context is null, no main form is set and the timer
                // runs until Dispose.
                this.MainForm = this.applicationContext.MainForm;
            }
        }

        #region statics

        static void PreInit()
        {
        }

        #endregion

        #region Member Variables        

        private bool disposedValue = false;        /* To detect redundant calls */
        private readonly object sync = new object();
        /// <summary>
        /// Shared with the timer thread; Stop, Dispose and Start on it happen only under sync,
        /// checked against disposedValue.
        /// </summary>
        private readonly System.Timers.Timer timerLogger;
        private readonly ApplicationContext applicationContext;
        #endregion

        #region Implementation

        private void OnTimerLoggingElapsed(object sender, ElapsedEventArgs e)
        {
            if (Log.QueuedMessagesCount > 0)
            {
                Log.ProcessQueue(null);
            }

            Monitor.Enter(sync);

            try
            {
                if (!this.disposedValue)
                {
                    // Re-arming only while not disposed stops the timer from being restarted after
                    // shutdown has disposed it.
                    this.timerLogger.Start();
                }
            }
            catch (Exception)
            {
                // Ignore: restarting the timer is best effort
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        /// <summary>
        /// Stops the logging timer when the main form closes.
        /// </summary>
        /// <param name="sender">Object that triggered the event</param>
        /// <param name="e">A System.EventArgs that contains the event data</param>
        protected override void OnMainFormClosed(object sender, System.EventArgs e)
        {
            Monitor.Enter(sync);

            try
            {
                if (!this.disposedValue)
                {
                    this.disposedValue = true;
                    this.timerLogger.Stop();
                    this.timerLogger.Dispose();
                    // Final ProcessQueue after the timer is stopped handles messages queued since
                    // the last tick.
                    Log.ProcessQueue(null);
                }
            }
            finally
            {
                Monitor.Exit(sync);    
            }
            
            // The base call runs after the lock is released and ends the application's message
            // loop.
            base.OnMainFormClosed(sender, e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose managed resources:
                lock (sync)
                {
                    // Skipped when OnMainFormClosed already did this shutdown, so the flush is not
                    // repeated.
                    if (!this.disposedValue)
                    {
                        this.disposedValue = true;
                        this.timerLogger.Stop();
                        this.timerLogger.Dispose();
                        Log.ProcessQueue(null);
                    }
                }

                if (applicationContext != null)
                {
                    // This context owns the wrapped context and disposes it along with itself.
                    applicationContext.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion

    }
}
