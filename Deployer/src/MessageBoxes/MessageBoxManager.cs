/*
 * Adapts the shared message box manager so that remembered answers are read from and written to
 * Talnelio.Common.Options, keyed by message. The single instance is reached through Instance.
 */
using Talnelio.Common.MessageBoxes;

namespace Talnelio.DE2.MessageBoxes
{
	/// <summary>
	/// Application-wide singleton that keeps remembered message box answers in Talnelio.Common.Options,
	/// keyed by message.
	/// </summary>
	public class MessageBoxManager : Talnelio.Common.MessageBoxes.MessageBoxManager
	{
		private static MessageBoxManager _instance;

		private MessageBoxManager()
		{
		}

		/// <summary>
		/// The instance is created on first access, and the private constructor leaves this
		/// property as the only way to get one.
		/// </summary>
		public static MessageBoxManager Instance => _instance ?? (_instance = new MessageBoxManager());

		public override System.Type ResourcesType => typeof (MessageBoxManager);
		
		public override System.Windows.Forms.DialogResult GetSavedResult(string messageKey)
		{
			return Talnelio.Common.Options.GetMessageBoxResult(messageKey);
		}

		public override void SetSavedResult(string messageKey, System.Windows.Forms.DialogResult result)
		{
			Talnelio.Common.Options.SetMessageBoxResult(messageKey, result);
		}
	}
}
