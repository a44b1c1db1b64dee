using System;
using System.Threading;

namespace Talnelio.Common.Threading {
   public class ThreadPoolWait : IDisposable {

      /// <summary>
      /// Starts at 1 so the count cannot reach zero while items are still being queued; WaitOne
      /// removes this extra count.
      /// </summary>
      private int _threadCount = 1;
      private ManualResetEvent _doneEvent = new ManualResetEvent(false);

      public void QueueUserWorkItem(WaitCallback callback) {
         this.QueueUserWorkItem(callback, null);
      }
      public void QueueUserWorkItem(WaitCallback callback, object state) {
         CheckDisposed();

         // Count how many callbacks are outstanding
         Interlocked.Increment(ref _threadCount);

         // Have the ThreadPool execute our wrapper callback
         //  so we can execute the real callback & know when the real
         //  callback completes.    
         ThreadPool.QueueUserWorkItem(WrapperCallback,
             new CallbackInfo(callback, state));
      }

      public bool WaitOne() {
         return WaitOne(-1, false);
      }

      public bool WaitOne(TimeSpan timeout, bool exitContext) {
         return WaitOne((int)timeout.TotalMilliseconds, exitContext);
      }

      /// <summary>
      /// Waits until every queued item has finished. Only one thread should wait at a time, because
      /// each call removes the starting count once.
      /// </summary>
      public bool WaitOne(int millisecondsTimeout, bool exitContext) {
         CheckDisposed();
         // Decrement the count by the one we initialized it to
         // in the constructor
         SignalThreadCompleted();

         bool WaitResult = _doneEvent.WaitOne(millisecondsTimeout, exitContext);
         if(WaitResult) {
            // Reset event back to non-signaled state
            _threadCount = 1;
            _doneEvent.Reset();
            return WaitResult;
         } else {
            // On timeout the starting count is put back, so a later WaitOne can remove it again
            // without the count going negative.
            Interlocked.Increment(ref _threadCount);
         }
         return WaitResult;
      }

      // Wrapper method that executes the real callback and
      // signals when the real callback completes
      private void WrapperCallback(object state) {
         CallbackInfo ci = (CallbackInfo)state;
         try {
            ci.Callback(ci.State);
         }
         finally {
            // In finally so a callback that throws still counts as finished; otherwise WaitOne
            // would never return.
            SignalThreadCompleted();
         }
      }

      // When the count reaches 0, it sets the ManualResetEvent
      private void SignalThreadCompleted() {
         // For example, two items make the count 3; the two callbacks and WaitOne each decrement
         // it, and the third decrement reaches 0 and sets the event.
         if(Interlocked.Decrement(ref _threadCount) == 0) {
            _doneEvent.Set();
         }
      }
      private void CheckDisposed() {
         if(_doneEvent == null)
            throw new ObjectDisposedException(GetType().Name);
      }
      
      public void Dispose() {
         if(_doneEvent != null) {
            GC.SuppressFinalize(this);
            _doneEvent.Dispose();
            _doneEvent = null;
         }
      }
      class CallbackInfo {
         public WaitCallback Callback;
         public object State;
         public CallbackInfo(WaitCallback callback, object state) {
            this.Callback = callback;
            this.State = state;
         }
      }
   }
}
