/*
 * Command that shows a RemarkTextSaveAsForm built from the owner, caption and messages captured at
 * construction. It runs only synchronously and returns true once the dialog closes. While the
 * dialog is open, the static ActiveDialog, which is shared by every instance, points to it. It is
 * reset to null after the dialog closes.
 */
using System.Windows.Forms;

using Talnelio.Common.Commands;
using Talnelio.Common.MessageBoxes;

namespace Talnelio.Common
{
	public class ShowRemarkTextSaveAsFormCommand : Command
	{
		#region Private fields

		readonly Form owner;
		readonly string caption;
		readonly string labelMessage;
		readonly string textMessage;
		readonly string commandDescription;
		#endregion

		#region Public properties
		public static RemarkTextSaveAsForm ActiveDialog { get { return dialog; } }
		#endregion

		#region Public methods

		public ShowRemarkTextSaveAsFormCommand(Form owner, string caption, string labelMessage, string textMessage, string commandDescription)
		{
			this.owner = owner;
			this.caption = caption; 
			this.labelMessage = labelMessage;
			this.textMessage = textMessage;
			this.commandDescription = commandDescription; 
		}
		#endregion

		#region Command Overrides
		public override bool CanExecuteAsync { get { return false; } }
		#endregion

		#region Command Overrides
		public override string Description
		{
			get { return commandDescription; }
		}
		#endregion

		#region Command Overrides
		private static RemarkTextSaveAsForm dialog;
		protected override bool ConcreteExecute()
		{
			// No owner is passed to ShowDialog, so the form's parent comes from the Owner set in
			// its constructor.
			using (RemarkTextSaveAsForm dlg = new RemarkTextSaveAsForm(owner,caption, labelMessage, textMessage))
			{
				dialog = dlg;
				dlg.ShowDialog();
				dialog = null; 
			}
			return true;
		}
        #endregion
    }
}
