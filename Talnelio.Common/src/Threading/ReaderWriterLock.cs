/*
 * Wraps System.Threading.ReaderWriterLock by forwarding each call to one private instance, and
 * adds a paired helper that gets a writer lock whether or not the calling thread already holds a
 * lock. AcquireOrUpgradeToWriterLock returns a cookie that must be handed back to
 * ReleaseOrDowngradeFromWriterLock, which uses it to choose between releasing the lock and
 * returning to the earlier reader state.
 */
using System;
using System.Security.Policy;

namespace Talnelio.Common.Threading {
    public class ReaderWriterLock {
        /// <summary>
        /// Lock ownership in the underlying lock is per thread, so a lock must be released on the
        /// thread that acquired it.
        /// </summary>
        private readonly System.Threading.ReaderWriterLock _lock = new System.Threading.ReaderWriterLock();
        public void AcquireReaderLock(int millisecondsTimeout) {
            _lock.AcquireReaderLock(millisecondsTimeout);
        }

        public void AcquireReaderLock(TimeSpan timeout) {
           _lock.AcquireReaderLock(timeout);
        }

        public void AcquireWriterLock(int millisecondsTimeout) {
            _lock.AcquireWriterLock(millisecondsTimeout);
        }

        public void AcquireWriterLock(TimeSpan timeout) {
            _lock.AcquireWriterLock(timeout);
        }

        public void DowngradeFromWriterLock(ref System.Threading.LockCookie lockCookie) {
            _lock.DowngradeFromWriterLock(ref lockCookie);
        }

        public System.Threading.LockCookie ReleaseLock() {
            return _lock.ReleaseLock();
        }

        [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
        public void ReleaseReaderLock() {
            _lock.ReleaseReaderLock();
        }

        [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
        public void ReleaseWriterLock() {
            _lock.ReleaseWriterLock();
        }

        public void RestoreLock(ref System.Threading.LockCookie lockCookie) {
            _lock.RestoreLock(ref lockCookie);
        }

        /// <summary>
        /// A thread already holding a reader or writer lock is upgraded, and the returned cookie
        /// records its prior state; a thread holding neither gets a fresh writer lock and a default
        /// cookie, which signals a plain release later.
        /// </summary>
        public System.Threading.LockCookie AcquireOrUpgradeToWriterLock(int millisecondsTimeout) {
            if(IsReaderLockHeld) return _lock.UpgradeToWriterLock(millisecondsTimeout);
            if(IsWriterLockHeld) return _lock.UpgradeToWriterLock(millisecondsTimeout);
            _lock.AcquireWriterLock(millisecondsTimeout);
            return default(System.Threading.LockCookie);
        }

        public void ReleaseOrDowngradeFromWriterLock(ref System.Threading.LockCookie lockCookie) {
            // A default cookie means the writer lock was acquired fresh, so it is released
            // outright; any other cookie came from an upgrade, and downgrading restores the lock
            // state saved in it.
            if (lockCookie == default(System.Threading.LockCookie)) _lock.ReleaseWriterLock();
            else _lock.DowngradeFromWriterLock(ref lockCookie);
        }

        public System.Threading.LockCookie UpgradeToWriterLock(int millisecondsTimeout) {
            return _lock.UpgradeToWriterLock(millisecondsTimeout);
        }

        public System.Threading.LockCookie UpgradeToWriterLock(TimeSpan timeout) {
            return _lock.UpgradeToWriterLock(timeout);
        }

        public bool IsReaderLockHeld {
            [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
            get {
                return _lock.IsReaderLockHeld;
            }
        }

        public bool IsWriterLockHeld {
            [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
            get {
                return _lock.IsWriterLockHeld;
            }
        }

        /// <summary>
        /// Exposes the underlying lock's writer sequence number, which changes as writer locks are
        /// acquired.
        /// </summary>
        public int WriterSeqNum {
            get {
                return _lock.WriterSeqNum;
            }
        }
    }
}
