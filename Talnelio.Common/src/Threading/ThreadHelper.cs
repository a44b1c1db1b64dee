/*
 * Runs one delegate on a dedicated thread with stored arguments, under impersonation of an
 * optional credential, and keeps its return value and any exception for the caller. Start launches
 * the thread on DoWork, WaitForThread joins it, and Output and Ex are read afterwards. DoWork
 * raises Finished from the worker thread once the result or error is stored.
 */
using System;
using System.Threading;
using System.Collections;

namespace Talnelio.Common.Threading {
	// This is used to run a given method inside a thread.
	//
	public class ThreadHelper {
		private Exception _Exception;
		private bool _IsAlive;
		private ArrayList _Args;
		private object _Result;
		public delegate void FinishedEventHandler(object p0);
		private Delegate _Method;
		private Thread _Thread;
		private System.Net.NetworkCredential _Cred;
		public event FinishedEventHandler Finished;

	public ThreadHelper() {
		_Args = new ArrayList();
	}

	public ThreadHelper(Delegate pMethod, params object[] args) : this(pMethod, null, args) { }

		public ThreadHelper(Delegate pMethod, System.Net.NetworkCredential cred, params object[] args) : this(){
			_Method = pMethod;
			_Cred = cred;
			// A null args array leaves the list empty, so DoWork invokes the delegate with zero
			// arguments.
			if (args != null) {
				foreach (object arg in args) {
					_Args.Add(arg);
				}
			}
		}

	public System.Net.NetworkCredential Credential {
		get { return _Cred; }
		set { _Cred = value; }
	}
        private DateTime start;
        public int SecondsRunning {
            get {
                return (int)(DateTime.Now - start).TotalSeconds;
            }
        }
	public bool Start() {
			return Start(ApartmentState.Unknown);
		}

	public bool Start(ApartmentState state) {
			ThreadStart starter;
			try {
				_Exception = null;
				starter = new ThreadStart(DoWork);
				_Thread = new Thread(starter);
				// Unknown leaves the thread's default apartment; any other state must be set
				// before the thread starts.
				if (state != ApartmentState.Unknown) _Thread.SetApartmentState(state);
				_Thread.Start();
                try {
                    start = DateTime.Now;
                    }catch { }
				return true;
			} catch (Exception ex) {
				_Exception = ex;
				try {
					_Thread.Abort();
				} catch (Exception) {
				}
				_Thread = null;
				return false;
			}
		}

		public bool WaitForThread() {
			return WaitForThread(-1);
		}

		/// <summary>
		/// The timeout is in milliseconds, -1 waits indefinitely; false means the thread is still
		/// running. Start must have succeeded first.
		/// </summary>
		public bool WaitForThread(int timeout) {
			return _Thread.Join(timeout);
		}

		public void Abort() {
			_Thread.Abort();
		}


		public object Output {
			get { return _Result; }
		}


		public Exception Ex {
			get { return _Exception; }
		}

		public void ThrowException() {
			if (_Exception != null) throw _Exception;
		}

		public bool IsAlive {
			get { return !_IsAlive; }
		}

		public void Reset() {
			_Exception = null;
			_Args = new ArrayList();
			_Result = null;
			_Method = null;
			_Thread = null;
			_Cred = null;
			_IsAlive = false;
		}
		    private void DoWork() {
		        _IsAlive = false;
		        try
		        {
		            if (_Method != null) {
		                object[] pArr = null;
		                if (_Args != null) {
		                    pArr = (object[])_Args.ToArray(typeof (object));
		                }
		                // The using block ends impersonation whether the delegate returns or
		                // throws.
		                using (UserImpersonation i = new UserImpersonation()) {
		                    i.ImpersonateUser(_Cred);
		                    _Result = _Method.DynamicInvoke(pArr);
		                }
		            } else {
		                _Exception = new ArgumentException("No Method given to execute!");
		            }
		        } catch (Exception ex) {
					// DynamicInvoke wraps exceptions thrown by the target in
					// TargetInvocationException, so unwrapping lets Ex show the delegate's own
					// exception.
					if (ex is System.Reflection.TargetInvocationException) {
						_Exception = ex.InnerException;
					} else {
						_Exception = ex;
					}
		        } finally {
		            if (Finished != null) Finished(this);
		            _IsAlive = true;
		        }
		    }

	}
}
