using System;
using System.Windows.Forms;
using Talnelio.Common;

namespace Talnelio.DE2.BusinessLogic.MessageBoxes
{
	/// <summary>
	/// Message boxes of the business logic; remembered answers are kept in Options, keyed by message.
	/// </summary>
	public class MessageBoxManager : Talnelio.Common.MessageBoxes.MessageBoxManager
	{
		private static MessageBoxManager _instance;

		private MessageBoxManager()
		{
		}

		/// <summary>
		/// Lazy singleton without locking, so it must be used from the UI thread only.
		/// </summary>
		public static new MessageBoxManager Instance
		{
			get
			{
				if (_instance == null)
					_instance = new MessageBoxManager();

				return _instance;
			}
		}

		public override Type ResourcesType
		{
			get { return typeof(MessageBoxManager); }
		}

		public override DialogResult GetSavedResult(string messageKey)
		{
			return Options.GetMessageBoxResult(messageKey);
		}

		public override void SetSavedResult(string messageKey, DialogResult result)
		{
			Options.SetMessageBoxResult(messageKey, result);
		}
	}
}
