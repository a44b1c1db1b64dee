/*
 * Opens the main form's metadata editor. The command is enabled only when both a current source
 * and target store exist, the project is ready, and at least one of the two stores allows metadata
 * editing.
 */
using Talnelio.Common.Commands;

namespace Talnelio.DE2
{
	public class ViewMetadataEditorCommand : Command
	{
		public override string Description
		{
            get { return "Editing metadata"; }
		}

		public static bool IsEnabled
		{
			get
			{
                // Both stores must be present before their EnableMetaDataEditor flags are read.
                if ((MainForm.Instance.CurrentTargetStore == null) || (MainForm.Instance.CurrentSourceStore == null))
                {
                    return false;
                }

                return (MainForm.Instance.CurrentProject != null && MainForm.Instance.CurrentProject.IsReady &&
                        (MainForm.Instance.CurrentSourceStore.EnableMetaDataEditor ||
                         MainForm.Instance.CurrentTargetStore.EnableMetaDataEditor));

			}
		}

        protected override bool ConcreteEnabled
        {
            get { return IsEnabled; }
        }

		protected override bool ConcreteExecute()
		{
			MainForm.Instance.ShowMetadataForm();
			return true;
		}
	}
}
