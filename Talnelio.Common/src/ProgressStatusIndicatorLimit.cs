/*
 * Provides a read-only view over a parent indicator. The getters and the stop, pause and resume
 * signals forward to the parent, while the setters, Update and the sub-indicator members throw
 * NotSupportedException. The constructor subscribes to the parent's ProgressStatusUpdated, and
 * each event is re-raised to the handlers attached here with the original sender and arguments.
 */
using System;
using System.Collections.Generic;

namespace Talnelio.Common
{
	internal class ProgressStatusIndicatorLimit : IProgressStatusIndicator
	{
		#region fields
		readonly IProgressStatusIndicator myparent;
		EventHandler<ProgressStatusEventArgs> myhandler;
		#endregion

		#region public events
		public event EventHandler<ProgressStatusEventArgs> ProgressStatusUpdated
		{
			add
			{
				// This is a lock-free add. It reads the current delegate, builds the combined one,
				// and CompareExchange stores it only if the field still holds what was read. If
				// another thread changed the field in between, the loop retries with the newer
				// value. The remove accessor uses the same loop with Delegate.Remove.
				EventHandler<ProgressStatusEventArgs> ep2, ep1 = myhandler;
				do
				{
					ep2 = ep1;
					ep1 = System.Threading.Interlocked.CompareExchange(ref myhandler, (EventHandler<ProgressStatusEventArgs>)Delegate.Combine(ep2, value), ep1);
				}
				while (ep1 != ep2);
			}
			remove
			{
				EventHandler<ProgressStatusEventArgs> ep2, ep1 = myhandler;
				do
				{
					ep2 = ep1;
					ep1 = System.Threading.Interlocked.CompareExchange(ref myhandler, (EventHandler<ProgressStatusEventArgs>)Delegate.Remove(ep2, value), ep1);
				}
				while (ep1 != ep2);
			}
		}
		#endregion

		#region internal constructors
		internal ProgressStatusIndicatorLimit(IProgressStatusIndicator parent)
		{
			if (parent == null)
			{
				throw new ArgumentNullException("ODuDOCCDOuACODACODCDDCAAODAODC");
			}
			myparent = parent;
			// From here on, the parent's event list holds a reference to this object, and parent
			// events flow in through myProgressStatusUpdated.
			myparent.ProgressStatusUpdated += new EventHandler<ProgressStatusEventArgs>(myProgressStatusUpdated);
		}
		#endregion

		#region IProgressStatusIndicator Members

		public void Update(double progress, string status)
		{
			throw new System.NotSupportedException();
		}

		public string Status
		{
			get
			{
				return myparent.Status;
			}
			set
			{
				throw new System.NotSupportedException();
			}
		}

		public double Progress
		{
			get
			{
				return myparent.Progress;
			}
			set
			{
				throw new System.NotSupportedException();
			}
		}

		public bool StopSignaled
		{
			get
			{
				return myparent.StopSignaled;
			}
		}

		public void SignalStop()
		{
			myparent.SignalStop();
		}

		public void AttachSubIndicator(IProgressStatusIndicator subIndicator)
		{
			throw new NotSupportedException();
		}

		public void AttachSubIndicator(IProgressStatusIndicator subIndicator, double initialProgress, double finalProgress)
		{
			throw new NotSupportedException();
		}

		public void DetachSubIndicator()
		{
			throw new NotSupportedException();
		}

		public IProgressStatusIndicator SubIndicator
		{
			get { throw new NotSupportedException(); }
		}
		#endregion

		#region private methods
		void myProgressStatusUpdated(object sender, ProgressStatusEventArgs e)
		{
			// When no handler is attached here, the forwarded event is dropped.
			if (myhandler == null)
			{
				return;
			}
			myhandler(sender, e);
		}
		#endregion
		#region Implementation of IProgressStatusIndicator

		public bool PausedSignaled
		{
			get { return myparent.PausedSignaled; }
		}

		public bool ResumedSignaled
		{
			get { return myparent.ResumedSignaled; }
		}

		public void SignalPause()
		{
			myparent.SignalPause();
		}

		public void SignalResume()
		{
			myparent.SignalResume();
		}

		#endregion
	}
}
