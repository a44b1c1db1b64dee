/*
 * Shows a set-description rule part as a "then" or "and" clause or as a standalone sentence, in
 * plain text or as a link label whose link covers the description. A null or empty description is
 * shown as the placeholder "Description". Only labels from GetEventLabel react to clicks. A click
 * opens a free-text value dialog seeded with the current description and stores the result on the
 * rule part between BeginEdit and EndEdit.
 */
using System.Text;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DeploymentRuleEngine.Actions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
  public class SetDescriptionEditor : IRuleEditor
  {
    private readonly SetDescription _rulePart;

    public SetDescriptionEditor(SetDescription rulePart)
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
    /// The link begins at the builder length before the description is appended. "then set
    /// description to " is 24 characters, so a description "Docs" gets a link at (24, 4). The "
    /// and" prefix moves it to 25.
    /// </summary>
    public System.Windows.Forms.LinkLabel GetLabel(bool isFirst)
    {
      System.Windows.Forms.LinkLabel linkLabel = new System.Windows.Forms.LinkLabel();
      StringBuilder stringBuilder = new StringBuilder();
      if (isFirst)
        stringBuilder.Append("then set description to ");
      else
        stringBuilder.Append("  and set description to ");
      string description = string.IsNullOrEmpty(this._rulePart.Description) ? "Description" : this._rulePart.Description;
      // The LinkData "Description" is the key ll_LinkClicked compares against, so the two strings
      // must match.
      linkLabel.Links.Add(stringBuilder.Length, description.Length, "Description");
      stringBuilder.Append(description);
      linkLabel.Text = stringBuilder.ToString();
      linkLabel.AutoSize = true;
      return linkLabel;
    }

    /// <summary>
    /// Repeats GetLabel's wording without the link, so changes must be made in both places.
    /// </summary>
    public string GetText(bool isFirst)
    {
      string description = string.IsNullOrEmpty(this._rulePart.Description) ? "Description" : this._rulePart.Description;
      return !isFirst ? string.Format("  and set description to {0}", description) : string.Format("then set description to {0}", description);
    }

    /// <summary>
    /// "Set description to " is 19 characters, so the link starts at 19.
    /// </summary>
    public System.Windows.Forms.LinkLabel GetGeneralLabel()
    {
      System.Windows.Forms.LinkLabel linkLabel = new System.Windows.Forms.LinkLabel();
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("Set description to ");
      string description = string.IsNullOrEmpty(this._rulePart.Description) ? "Description" : this._rulePart.Description;
      linkLabel.Links.Add(stringBuilder.Length, description.Length, "Description");
      stringBuilder.Append(description);
      linkLabel.Text = stringBuilder.ToString();
      linkLabel.AutoSize = true;
      return linkLabel;
    }

    public string GetGeneralText()
    {
      string description = string.IsNullOrEmpty(this._rulePart.Description) ? "Description" : this._rulePart.Description;
      return string.Format("Set description to {0}", description);
    }

    private void ll_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
      this._rulePart.BeginEdit();
      try
      {
        // A link whose data is not "Description" is ignored, but the finally block still runs.
        if (e.Link.LinkData.ToString() != "Description")
          return;
        using (ValueSelector valueSelector = new ValueSelector(this._rulePart.Description))
        {
          if (valueSelector.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            return;
          // The dialog's value is stored as returned. An empty string here later shows as the
          // placeholder.
          this._rulePart.Description = valueSelector.SelectedValue;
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
