/*
 * Keeps one shared message box manager, created on first use, that points resource lookups at this
 * type and stores remembered dialog answers in Options under each message key.
 */
using System;
using System.Resources;
using System.Windows.Forms;

using Talnelio.Common;
using Talnelio.Common.MessageBoxes;

namespace Talnelio.DE2.XmlStore.MessageBoxes
{
	public class MessageBoxManager : Talnelio.Common.MessageBoxes.MessageBoxManager
	{
		private static MessageBoxManager _instance;

		private MessageBoxManager() : base() {}
		
		public static MessageBoxManager Instance
		{
			get
			{
				// The instance is created on the first read of this property and reused on every
				// later read.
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
