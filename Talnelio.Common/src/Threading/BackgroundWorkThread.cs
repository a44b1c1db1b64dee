using System;
using System.ComponentModel;
using System.Threading;

namespace Talnelio.Common.Threading {
	/// <summary>
	/// Runs DoWork on a dedicated thread and raises RunWorkerCompleted on that same thread; one
	/// operation at a time.
	/// </summary>
	public class BackgroundWorkThread : IDisposable {
		/// <summary>
		    /// Occurs when <see cref="RunWorkerAsync"/> is called.
		    /// </summary>
		    public event DoWorkEventHandler DoWork;

		    /// <summary>
		    /// Occurs when the background operation has completed, has been
		    /// canceled, or has raised an exception.
		    /// </summary>
		    public event RunWorkerCompletedEventHandler RunWorkerCompleted;
		    private Thread thread;
	        private readonly ManualResetEvent resetEvent;

		#region IsBusy

		    /// <summary>
		    /// Gets a value indicating whether the
		    /// <see cref="BackgroundWorkThread"/> is still running an operation.
		    /// </summary>
		    public bool IsBusy {
			    get {
				    // The event is set while work runs and reset when it ends, so a zero-timeout
				    // wait reads busy without blocking.
				    return resetEvent.WaitOne(0, false);
			    }
		    }

		#endregion // IsBusy

	    public BackgroundWorkThread() {
			resetEvent = new ManualResetEvent(false);
	    }

		    /// <summary>
		    /// Starts execution of a background operation with a parameter.
		    /// </summary>
		    public void RunWorkerAsync(object arg) {
			    // Locking makes the busy check and Set one step, so two callers cannot both start
			    // a thread.
			    lock (this) {
				    if (IsBusy) {
					    throw new Exception("BackgroundWorker is still busy!");
				    } else {
					    // Set before the thread starts so IsBusy is already true when this call
					    // returns.
					    resetEvent.Set();
                        thread = new Thread(BackgroundThread);
					    thread.Start(arg);
				    }
			    }
		    }

		#region RunBackgroundOperation

	        private void BackgroundThread(object arg) {
	            var evntArgs = new DoWorkEventArgs(arg);  evntArgs.Cancel = false;
			    Exception ex = null;

			    try {
				    try {
					    // Call user code.
					    //
					    if (DoWork != null)
						    DoWork(null, evntArgs);
				    } catch (Exception e) {
					    ex = e;
				    } finally {
					    // Raise RunWorkerCompleted
					    //
		                var e_ = new RunWorkerCompletedEventArgs(evntArgs.Result, ex, evntArgs.Cancel);
					    if (RunWorkerCompleted != null)
						    RunWorkerCompleted(null, e_);
				    }
			    } finally {
				    // Reset only after RunWorkerCompleted has returned, so a handler that calls
				    // RunWorkerAsync again still sees the worker busy and gets an exception.
				    resetEvent.Reset();
			    }
		    }

		#endregion // RunBackgroundOperation
        public void Dispose() {
            if (resetEvent != null) {
                resetEvent.Dispose();
                GC.SuppressFinalize(this);
            }
        }
	}
	
}
