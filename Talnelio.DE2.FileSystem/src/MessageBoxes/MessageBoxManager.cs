/*
 * Supplies this assembly's single message-box manager, created on first read of Instance, which
 * points the shared base class at this type for resources and keeps remembered dialog answers in
 * Options under each message key.
 */
using System;
using Talnelio.Common;
using Talnelio.Common.MessageBoxes;

namespace Talnelio.DE2.FileSystem.MessageBoxes
{
	public class MessageBoxManager : Talnelio.Common.MessageBoxes.MessageBoxManager
	{
		#region Singleton

		private static MessageBoxManager _instance;

		private MessageBoxManager()
		{
		}

		public static MessageBoxManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new MessageBoxManager();
				}

				return _instance;
			}
		}
		#endregion

		#region Override of MessageBoxManager

		public override Type ResourcesType
		{
			// Resources are looked up against this derived type rather than the base class.
			get { return typeof(MessageBoxManager); }
		}

		public override System.Windows.Forms.DialogResult GetSavedResult(string messageKey)
		{
			return Options.GetMessageBoxResult(messageKey);
		}

		public override void SetSavedResult(string messageKey, System.Windows.Forms.DialogResult result)
		{
			Options.SetMessageBoxResult(messageKey, result);
		}

		#endregion
	}
}
