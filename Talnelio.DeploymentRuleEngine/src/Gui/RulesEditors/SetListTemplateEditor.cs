/*
 * Turns a list template action into sentence text or a link label whose link covers the server
 * template number, with -1 shown as a placeholder. Clicking the link opens a value dialog. The
 * text is parsed as an integer and written back between BeginEdit and EndEdit, with CancelEdit
 * always run last.
 */
using System.Text;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DeploymentRuleEngine.Actions;
using Talnelio.DeploymentRuleEngine.MessageBoxes;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
  /// <summary>
  /// Renders a "use list template" action. A ServerTemplate of -1 stands for "not set".
  /// </summary>
  public class SetListTemplateEditor : IRuleEditor
  {
    /// <summary>
    /// Each method reads ServerTemplate from this action when it is called, so a label only shows a
    /// new value once it is built again.
    /// </summary>
    private readonly SetListTemplate _rulePart;

    public SetListTemplateEditor(SetListTemplate rulePart)
    {
      this._rulePart = rulePart;
    }

    public System.Windows.Forms.LinkLabel GetEventLabel(bool isFirst)
    {
      System.Windows.Forms.LinkLabel label = this.GetLabel(isFirst);
      // Only labels from this method react to clicks. A label from GetLabel alone has the link but
      // no handler.
      label.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ll_LinkClicked);
      return label;
    }

    public System.Windows.Forms.LinkLabel GetLabel(bool isFirst)
    {
      System.Windows.Forms.LinkLabel linkLabel = new System.Windows.Forms.LinkLabel();
      StringBuilder stringBuilder = new StringBuilder();
      if (isFirst)
        stringBuilder.Append("then use list template having server template ");
      else
        stringBuilder.Append("  and use list template having server template ");
      // The link starts at the end of the prefix. "then use list template having server template "
      // is 46 characters, so a value of 101 gives a link from 46 with length 3. With "  and " the
      // start is 47.
      string serverTemplate = this._rulePart.ServerTemplate.ToString();
      // -1 is shown as the placeholder "Server Template ID" instead of the number.
      if (this._rulePart.ServerTemplate == -1)
        serverTemplate = "Server Template ID";
      // The link data "ServerTemplate" must match the check in ll_LinkClicked.
      linkLabel.Links.Add(stringBuilder.Length, serverTemplate.Length, "ServerTemplate");
      stringBuilder.Append(serverTemplate);
      linkLabel.Text = stringBuilder.ToString();
      linkLabel.AutoSize = true;
      return linkLabel;
    }

    /// <summary>
    /// Builds the same sentence as GetLabel without a link, so the two prefixes and the -1
    /// placeholder must stay in step.
    /// </summary>
    public string GetText(bool isFirst)
    {
      StringBuilder stringBuilder = new StringBuilder();
      if (isFirst)
        stringBuilder.Append("then use list template having server template ");
      else
        stringBuilder.Append("  and use list template having server template ");
      string serverTemplate = this._rulePart.ServerTemplate.ToString();
      if (this._rulePart.ServerTemplate == -1)
        serverTemplate = "Server Template ID";
      stringBuilder.Append(serverTemplate);
      return stringBuilder.ToString();
    }

    public System.Windows.Forms.LinkLabel GetGeneralLabel()
    {
      System.Windows.Forms.LinkLabel linkLabel = new System.Windows.Forms.LinkLabel();
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("Use list template having server template ");
      string serverTemplate = this._rulePart.ServerTemplate.ToString();
      if (this._rulePart.ServerTemplate == -1)
        serverTemplate = "Server Template ID";
      // "Use list template having server template " is 41 characters, so the link starts at 41.
      linkLabel.Links.Add(stringBuilder.Length, serverTemplate.Length, "ServerTemplate");
      stringBuilder.Append(serverTemplate);
      linkLabel.Text = stringBuilder.ToString();
      linkLabel.AutoSize = true;
      return linkLabel;
    }

    public string GetGeneralText()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("Use list template having server template ");
      string serverTemplate = this._rulePart.ServerTemplate.ToString();
      if (this._rulePart.ServerTemplate == -1)
        serverTemplate = "Server Template ID";
      stringBuilder.Append(serverTemplate);
      return stringBuilder.ToString();
    }

    /// <summary>
    /// CancelEdit in finally runs on every exit, including a cancelled dialog and the path after
    /// EndEdit.
    /// </summary>
    private void ll_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
      this._rulePart.BeginEdit();
      try
      {
        if (e.Link.LinkData.ToString() != "ServerTemplate")
          return;
        // An unset template (-1) opens the value dialog empty instead of showing "-1".
        string text = string.Empty;
        if (this._rulePart.ServerTemplate != -1)
          text = this._rulePart.ServerTemplate.ToString();
        using (ValueSelector valueSelector = new ValueSelector(text))
        {
          if (valueSelector.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            return;
          // On non-numeric input the user is warned and the previous value is kept. An empty
          // previous text fails to parse, so it stays -1.
          if (!int.TryParse(valueSelector.SelectedValue, out int result))
          {
            // The sender is the clicked LinkLabel. Its form owns the warning box.
            MessageBoxManager.Instance.Show(((System.Windows.Forms.LinkLabel) sender).FindForm(), "RuleEngine.ServerTemplateANumber");
            if (!int.TryParse(text, out result))
              result = -1;
          }
          // This line is also reached after the warning. For example, "abc" typed over a previous
          // 101 stores 101 again and still commits.
          this._rulePart.ServerTemplate = result;
          // EndEdit runs before the CancelEdit in finally, on the OK path only.
          this._rulePart.EndEdit();
        }
      }
      finally
      {
        this._rulePart.CancelEdit();
      }
    }
  }
}
