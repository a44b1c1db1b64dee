/*
 * Rule editor for a condition with no settings. The constructor ignores its rule part, and every
 * method returns fixed text, either plain or in a LinkLabel with no links. The event label is the
 * same as the plain label, so nothing can be clicked.
 */
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DeploymentRuleEngine.Conditions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
  public class IsNewParentMeetingWorkspaceEditor : IRuleEditor
	{
    public IsNewParentMeetingWorkspaceEditor(IsNewParentMeetingWorkspace rulePart)
    {}

    public System.Windows.Forms.LinkLabel GetEventLabel(bool isFirst)
    {
      return GetLabel(isFirst);
    }
    public System.Windows.Forms.LinkLabel GetLabel(bool isFirst)
    {
      var label = new System.Windows.Forms.LinkLabel();

      if (isFirst)
        label.Text = "If expected target parent is a Meeting Workspace";
      else
        label.Text = "  and expected target parent is a Meeting Workspace";

      // A new LinkLabel links its whole text by default; clearing the links leaves it as plain
      // text.
      label.Links.Clear();
      label.AutoSize = true;

      return label;
    }
    public string GetText(bool isFirst)
    {
      if (isFirst)
        return @"If expected target parent is a Meeting Workspace";
      else
        return @"  and expected target parent is a Meeting Workspace";
    }

    public System.Windows.Forms.LinkLabel GetGeneralLabel()
    {
      var label = new System.Windows.Forms.LinkLabel
      {
        Text = "Expected target parent is a Meeting Workspace"
      };

      label.Links.Clear();
      label.AutoSize = true;

      return label;
    }
    public string GetGeneralText()
    {
      return @"Expected target parent is a Meeting Workspace";
    }
	}
}
