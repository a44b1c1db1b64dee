using System;

namespace Talnelio.Common
{
    /// <summary>
    /// A view of a progress indicator that can be read and listened to but not changed: setters,
    /// updates, attaching and signals throw InvalidOperationException.
    /// </summary>
    internal class ReadOnlyProgressStatus : IProgressStatusIndicator
    {
        private readonly IProgressStatusIndicator inner;

        public ReadOnlyProgressStatus(IProgressStatusIndicator inner)
        {
            if (inner == null)
                throw new ArgumentNullException("inner");
            this.inner = inner;
        }

        public IProgressStatusIndicator SubIndicator
        {
            get { return inner.SubIndicator == null ? null : new ReadOnlyProgressStatus(inner.SubIndicator); }
        }

        public string Status
        {
            get { return inner.Status; }
            set { throw ReadOnlyError(); }
        }

        public double Progress
        {
            get { return inner.Progress; }
            set { throw ReadOnlyError(); }
        }

        public bool StopSignaled { get { return inner.StopSignaled; } }

        public bool PausedSignaled { get { return inner.PausedSignaled; } }

        public bool ResumedSignaled { get { return inner.ResumedSignaled; } }

        public void AttachSubIndicator(IProgressStatusIndicator subIndicator) { throw ReadOnlyError(); }

        public void AttachSubIndicator(IProgressStatusIndicator subIndicator, double initialProgress, double finalProgress) { throw ReadOnlyError(); }

        public void DetachSubIndicator() { throw ReadOnlyError(); }

        public void Update(double progress, string status) { throw ReadOnlyError(); }

        public void SignalStop() { throw ReadOnlyError(); }

        public void SignalPause() { throw ReadOnlyError(); }

        public void SignalResume() { throw ReadOnlyError(); }

        public event EventHandler<ProgressStatusEventArgs> ProgressStatusUpdated
        {
            add { inner.ProgressStatusUpdated += value; }
            remove { inner.ProgressStatusUpdated -= value; }
        }

        private static Exception ReadOnlyError()
        {
            return new InvalidOperationException("The progress status indicator is read-only.");
        }
    }
}
