/*
 * Holds a progress fraction between 0 and 1 and a status text, and raises ProgressStatusUpdated
 * each time either is accepted. A second indicator can be attached as a child: its own 0 to 1
 * progress is mapped into a slice of this one, and its status is copied over. While a child is
 * attached, direct updates throw, so progress only comes from the child. Stop, pause and resume
 * requests are stored as flags and passed on to the attached child. Subscribing and unsubscribing
 * use a lock-free compare-exchange loop.
 */
using System;
using System.Threading;

namespace Talnelio.Common
{
    /// <summary>
    /// Helper class for providing progress 
    /// </summary>
    public class ProgressStatusIndicator : IProgressStatusIndicator
    {
        private EventHandler<ProgressStatusEventArgs> eventHandler;
        private double progress;
        private bool stopSignaled;
        private bool pausedSignaled;
        private bool resumedSignaled;
        private string status;

        private double subInitialProgress;
        private IProgressStatusIndicator subprogress;
        private double subFinalProgress;

        /// <summary>
        /// Create new instance of ProgressStatusIndicator
        /// </summary>
        public ProgressStatusIndicator()
            : this(0, "")
        {
        }

        public ProgressStatusIndicator(double progress, string status)
        {
            // Goes through the same range checks as any update; no handler can be subscribed yet,
            // so no event is raised.
            Update(progress, status);
        }

        public static IProgressStatusIndicator ReadOnly(IProgressStatusIndicator indicator)
        {
            return new ReadOnlyProgressStatus(indicator);
        }

        public void AttachSubIndicator(IProgressStatusIndicator subIndicator)
        {
            this.AttachSubIndicator(subIndicator, 0.0, 1.0);
        }

        public void AttachSubIndicator(IProgressStatusIndicator subIndicator,
            double initialProgress, double finalProgress)
        {
            // Only one child at a time; a second attach throws until DetachSubIndicator is called.
            if (subprogress != null)
                throw new InvalidOperationException();

            if (subIndicator == null)
                throw new ArgumentNullException("subIndicator");
            if (initialProgress < 0.0)
                throw new ArgumentOutOfRangeException("initialProgress");
            if (initialProgress > 1.0)
                throw new ArgumentOutOfRangeException("initialProgress");
            if (finalProgress < 0.0 || finalProgress > 1.0)
                throw new ArgumentOutOfRangeException("finalProgress");
            // Equal bounds are allowed; the child's progress then always maps to that single
            // value.
            if (finalProgress < initialProgress)
                throw new ArgumentException(
                    "finalProgress must be greater than or equal to initialProgress");

            subInitialProgress = initialProgress;
            subFinalProgress = finalProgress;
            subprogress = subIndicator;
            // From here on, every child update recomputes this indicator's progress and raises
            // this indicator's event.
            subprogress.ProgressStatusUpdated += UpdateSubProgress;

        }

        public void DetachSubIndicator()
        {
            if (subprogress == null)
                throw new InvalidOperationException();

            // Progress and status keep their last mapped values, and Update works again after
            // this.
            subprogress.ProgressStatusUpdated -= UpdateSubProgress;
            subprogress = null;
        }

        public IProgressStatusIndicator SubIndicator
        {
            get { return subprogress; }
        }

        /// <summary>
        /// Update the progress of the operation
        /// </summary>
        public void Update(double progress, string status)
        {
            // The Progress and Status setters also route through here, so they throw too while a
            // child is attached.
            if (subprogress != null)
                throw new InvalidOperationException();

            UpdateInternal(progress, status);
        }


        public void SignalStop()
        {
            // The flag is set before it is forwarded, so a chain of attached indicators all see
            // it; nothing here clears it again.
            this.stopSignaled = true;
            if (this.subprogress != null)
                this.subprogress.SignalStop();
        }

        /// <summary>
        /// Internal implementation of Update(double progress, string status)
        /// </summary>
        private void UpdateInternal(double progress, string status)
        {
            // Out-of-range values throw before any field is written, so the previous state is
            // kept.
            if (progress < 0.0)
                throw new ArgumentOutOfRangeException("progress");
            if (progress > 1.0)
                throw new ArgumentOutOfRangeException("progress");

            this.progress = progress;
            this.status = status;
            if (eventHandler != null)
                eventHandler(this, new ProgressStatusEventArgs(progress, status));
        }

        public event EventHandler<ProgressStatusEventArgs> ProgressStatusUpdated
        {
            add
            {
                EventHandler<ProgressStatusEventArgs> prev;
                EventHandler<ProgressStatusEventArgs> target = eventHandler;
                EventHandler<ProgressStatusEventArgs> orig;

                do
                {
                    orig = target;
                    prev = (EventHandler<ProgressStatusEventArgs>)Delegate.Combine(orig, value);

                    // CompareExchange returns the delegate it actually found; if another thread
                    // changed the field since it was read, the loop retries with that value, so
                    // concurrent subscriptions are not lost.
                    target = Interlocked.CompareExchange(ref this.eventHandler, prev, orig);
                }
                while (target != orig);
            }
            remove
            {
                EventHandler<ProgressStatusEventArgs> prev;
                EventHandler<ProgressStatusEventArgs> target = eventHandler;
                EventHandler<ProgressStatusEventArgs> orig;

                do
                {
                    orig = target;
                    // If the handler is not subscribed, Delegate.Remove returns the list unchanged
                    // and the exchange still succeeds.
                    prev = (EventHandler<ProgressStatusEventArgs>)Delegate.Remove(orig, value);
                    target = Interlocked.CompareExchange(ref this.eventHandler, prev, orig);
                }
                while (target != orig);
            }
        }

        private void UpdateSubProgress(object sender, ProgressStatusEventArgs args)
        {
            // Example: with the slice 0.2 to 0.6 and the child at 0.5, progress becomes 0.2 + 0.5
            // × 0.4 = 0.4. This goes through UpdateInternal, which skips the attached-child check
            // in Update.
            this.progress = this.subInitialProgress
                + this.subprogress.Progress
                * (this.subFinalProgress - this.subInitialProgress);
            UpdateInternal(this.progress, this.subprogress.Status);
        }

        #region IProgressStatusIndicator Members

        public void SignalPause()
        {
            // Pause and resume clear each other, so at most one of the two flags is true; both
            // start false.
            this.resumedSignaled = false;
            this.pausedSignaled = true;
            if (this.subprogress != null)
                this.subprogress.SignalPause();
        }

        public void SignalResume()
        {
            this.resumedSignaled = true;
            this.pausedSignaled = false;
            if (this.subprogress != null)
                this.subprogress.SignalResume();
        }

        public string Status
        {
            get { return status; }
            // Keeps the current progress and changes only the text.
            set { Update(this.Progress, value); }
        }

        public double Progress
        {
            get { return progress; }
            set { Update(value, this.Status); }
        }

        public bool StopSignaled
        {
            get { return stopSignaled; }
        }

        public bool PausedSignaled
        {
            get { return pausedSignaled; }
        }

        public bool ResumedSignaled
        {
            get { return resumedSignaled; }
        }
        #endregion
    }
}
