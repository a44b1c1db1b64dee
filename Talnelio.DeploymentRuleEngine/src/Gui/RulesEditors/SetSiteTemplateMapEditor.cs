/*
 * Shows a set-site-template-mapping rule part as fixed sentences in which the word "mapping" is a
 * link. Clicking that link opens a site template map editor over the part's entries. The text
 * never depends on the rule part, so the link offsets are hard-coded and must track the wording.
 * Only labels from GetEventLabel carry the click handler.
 */
using System.Windows.Forms;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DeploymentRuleEngine.Actions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
  public class SetSiteTemplateMapEditor : IRuleEditor
  {
    private readonly SetSiteTemplateMap _rulePart;

    public SetSiteTemplateMapEditor(SetSiteTemplateMap rulePart)
    {
      this._rulePart = rulePart;
    }

    public LinkLabel GetEventLabel(bool isFirst)
    {
      LinkLabel label = this.GetLabel(isFirst);
      label.LinkClicked += new LinkLabelLinkClickedEventHandler(this.ll_LinkClicked);
      return label;
    }

    public LinkLabel GetLabel(bool isFirst)
    {
      LinkLabel linkLabel = new LinkLabel();
      // In "then set template using the following mapping", "mapping" starts at 38 and is 7 long.
      // The "  and" prefix is one character longer, giving 39.
      if (isFirst)
      {
        linkLabel.Text = "then set template using the following mapping";
        linkLabel.Links.Add(38, 7, "Mapping");
      }
      else
      {
        linkLabel.Text = "  and set template using the following mapping";
        linkLabel.Links.Add(39, 7, "Mapping");
      }
      linkLabel.AutoSize = true;
      return linkLabel;
    }

    public string GetText(bool isFirst)
    {
      return !isFirst ? "  and set template using the following mapping" : "then set template using the following mapping";
    }

    public LinkLabel GetGeneralLabel()
    {
      // In "Set template using the following mapping", "mapping" starts at 33.
      return new LinkLabel()
      {
        Text = "Set template using the following mapping",
        Links = {
          {
            33,
            7,
            "Mapping"
          }
        },
        AutoSize = true
      };
    }

    public string GetGeneralText()
    {
      return "Set template using the following mapping";
    }

    private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      this._rulePart.BeginEdit();
      try
      {
        // "Mapping" must match the LinkData set by the label methods.
        if (e.Link.LinkData.ToString() != "Mapping")
          return;
        using (SiteTemplateMapEditor templateMapEditor = new SiteTemplateMapEditor(this._rulePart.Entries))
        {
          if (templateMapEditor.ShowDialog() != DialogResult.OK)
            return;
          // The edited entries replace the part's entries only on OK. CancelEdit in the finally
          // block still runs afterwards.
          this._rulePart.Entries = templateMapEditor.Entries;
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
