/*
 * Rule editor for a condition with no settings. The rule part passed in is ignored, and each
 * method returns fixed text, either plain or in a LinkLabel with no links. GetEventLabel returns
 * the plain label, so there is nothing to edit.
 */
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DeploymentRuleEngine.Conditions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
  public class IsSourceDocumentWorkspaceEditor : IRuleEditor
	{
    public IsSourceDocumentWorkspaceEditor(IsSourceDocumentWorkspace rulePart)
    {}

    public System.Windows.Forms.LinkLabel GetEventLabel(bool isFirst)
    {
      return GetLabel(isFirst);
    }
    public System.Windows.Forms.LinkLabel GetLabel(bool isFirst)
    {
      var label = new System.Windows.Forms.LinkLabel();

      if (isFirst)
        label.Text = "If source item is a Document Workspace";
      else
        label.Text = "  and source item is a Document Workspace";

      // A new LinkLabel links its whole text by default; clearing the links keeps the label from
      // looking clickable.
      label.Links.Clear();
      label.AutoSize = true;

      return label;
    }
    public string GetText(bool isFirst)
    {
      if (isFirst)
        return @"If source item is a Document Workspace";
      else
        return @"  and source item is a Document Workspace";
    }

    public System.Windows.Forms.LinkLabel GetGeneralLabel()
    {
      var label = new System.Windows.Forms.LinkLabel
      {
        Text = "Source item is a Document Workspace"
      };

      label.Links.Clear();
      label.AutoSize = true;

      return label;
    }
    public string GetGeneralText()
    {
      return @"Source item is a Document Workspace";
    }
	}
}
