/*
 * Shows a set-list-template-mapping rule part as fixed sentences in which the word "mapping" is a
 * link. Clicking that link opens a mapping editor for the part's entries. No text depends on the
 * rule part, so the link positions are hard-coded offsets. Only labels from GetEventLabel carry
 * the click handler.
 */
using System.Windows.Forms;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DeploymentRuleEngine.Actions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
  public class SetListTemplateMapEditor : IRuleEditor
  {
    private readonly SetListTemplateMap _rulePart;

    public SetListTemplateMapEditor(SetListTemplateMap rulePart)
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
      // The offsets point at "mapping". In "then set list template using the following mapping" it
      // starts at character 43 and is 7 long. The two-space "  and" prefix is one character
      // longer, giving 44. Any change to the wording means recalculating the offsets.
      if (isFirst)
      {
        linkLabel.Text = "then set list template using the following mapping";
        linkLabel.Links.Add(43, 7, "Mapping");
      }
      else
      {
        linkLabel.Text = "  and set list template using the following mapping";
        linkLabel.Links.Add(44, 7, "Mapping");
      }
      linkLabel.AutoSize = true;
      return linkLabel;
    }

    public string GetText(bool isFirst)
    {
      return !isFirst ? "  and set list template using the following mapping" : "then set list template using the following mapping";
    }

    public LinkLabel GetGeneralLabel()
    {
      // In "Set list template using the following mapping", "mapping" starts at 38.
      return new LinkLabel()
      {
        Text = "Set list template using the following mapping",
        Links = {
          {
            38,
            7,
            "Mapping"
          }
        },
        AutoSize = true
      };
    }

    public string GetGeneralText()
    {
      return "Set list template using the following mapping";
    }

    private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      this._rulePart.BeginEdit();
      try
      {
        // "Mapping" must match the LinkData set by the label methods.
        if (e.Link.LinkData.ToString() != "Mapping")
          return;
        using (ListTemplateMapEditor listTemplateMapEditor = new ListTemplateMapEditor(this._rulePart.Entries))
        {
          if (listTemplateMapEditor.ShowDialog() != DialogResult.OK)
            return;
          // The dialog's entries replace the part's entries only on OK. CancelEdit in the finally
          // block runs on every exit.
          this._rulePart.Entries = listTemplateMapEditor.Entries;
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
