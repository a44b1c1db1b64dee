/*
 * Shows a set-site-template rule part as a clause or standalone sentence in which the template
 * name is a link, and lets the user type a new name. A null or empty SiteTemplateName is shown as
 * "Site Template". The link's data key is "SiteTemplateName", not the placeholder text. Only
 * labels from GetEventLabel handle clicks. The handler writes the chosen name between BeginEdit
 * and EndEdit, and CancelEdit runs on every exit.
 */
using System.Text;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DeploymentRuleEngine.Actions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
  public class SetSiteTemplateEditor : IRuleEditor
  {
    private readonly SetSiteTemplate _rulePart;

    public SetSiteTemplateEditor(SetSiteTemplate rulePart)
    {
      this._rulePart = rulePart;
    }

    public System.Windows.Forms.LinkLabel GetEventLabel(bool isFirst)
    {
      System.Windows.Forms.LinkLabel label = this.GetLabel(isFirst);
      label.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ll_LinkClicked);
      return label;
    }

    /// <summary>
    /// The link start is the prefix length. "then set template to " is 21 characters, so an empty
    /// name gives a link at (21, 13) over the placeholder "Site Template". The "  and" prefix moves
    /// it to 22.
    /// </summary>
    public System.Windows.Forms.LinkLabel GetLabel(bool isFirst)
    {
      System.Windows.Forms.LinkLabel linkLabel = new System.Windows.Forms.LinkLabel();
      StringBuilder stringBuilder = new StringBuilder();
      if (isFirst)
        stringBuilder.Append("then set template to ");
      else
        stringBuilder.Append("  and set template to ");
      string siteTemplateName = string.IsNullOrEmpty(this._rulePart.SiteTemplateName) ? "Site Template" : this._rulePart.SiteTemplateName;
      // "SiteTemplateName" is the key ll_LinkClicked compares against.
      linkLabel.Links.Add(stringBuilder.Length, siteTemplateName.Length, "SiteTemplateName");
      stringBuilder.Append(siteTemplateName);
      linkLabel.Text = stringBuilder.ToString();
      linkLabel.AutoSize = true;
      return linkLabel;
    }

    /// <summary>
    /// Mirrors GetLabel's wording and placeholder, so changes must be made in both places.
    /// </summary>
    public string GetText(bool isFirst)
    {
      string siteTemplateName = string.IsNullOrEmpty(this._rulePart.SiteTemplateName) ? "Site Template" : this._rulePart.SiteTemplateName;
      return !isFirst ? string.Format("  and set template to {0}", siteTemplateName) : string.Format("then set template to {0}", siteTemplateName);
    }

    public System.Windows.Forms.LinkLabel GetGeneralLabel()
    {
      System.Windows.Forms.LinkLabel linkLabel = new System.Windows.Forms.LinkLabel();
      StringBuilder stringBuilder = new StringBuilder();
      // "Set template to " is 16 characters, so the link starts at 16.
      stringBuilder.Append("Set template to ");
      string siteTemplateName = string.IsNullOrEmpty(this._rulePart.SiteTemplateName) ? "Site Template" : this._rulePart.SiteTemplateName;
      linkLabel.Links.Add(stringBuilder.Length, siteTemplateName.Length, "SiteTemplateName");
      stringBuilder.Append(siteTemplateName);
      linkLabel.Text = stringBuilder.ToString();
      linkLabel.AutoSize = true;
      return linkLabel;
    }

    public string GetGeneralText()
    {
      string siteTemplateName = string.IsNullOrEmpty(this._rulePart.SiteTemplateName) ? "Site Template" : this._rulePart.SiteTemplateName;
      return string.Format("Set template to {0}", siteTemplateName);
    }

    private void ll_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
      this._rulePart.BeginEdit();
      try
      {
        // A click on any other link returns without opening the dialog.
        if (e.Link.LinkData.ToString() != "SiteTemplateName")
          return;
        using (ValueSelector valueSelector = new ValueSelector(this._rulePart.SiteTemplateName))
        {
          if (valueSelector.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            return;
          // The typed name is stored as returned. An empty value shows as the placeholder again.
          this._rulePart.SiteTemplateName = valueSelector.SelectedValue;
          this._rulePart.EndEdit();
        }
      }
      finally
      {
        // This runs on every exit path, including after EndEdit.
        this._rulePart.CancelEdit();
      }
    }
  }
}
