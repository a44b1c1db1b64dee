/*
 * Shows a set-site-owner rule part as a clause or standalone sentence in which the user name is a
 * link, and lets the user retype that name. A null or empty Username is shown as "User".
 * GetEventLabel is the only method that wires up clicks. The handler edits Username through a
 * free-text value dialog between BeginEdit and EndEdit, and CancelEdit runs at the end.
 */
using System.Text;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DeploymentRuleEngine.Actions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
  public class SetSiteOwnerEditor : IRuleEditor
  {
    private readonly SetSiteOwner _rulePart;

    public SetSiteOwnerEditor(SetSiteOwner rulePart)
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
    /// The link starts at the prefix length. "then set owner to " is 18 characters, so the user
    /// "admin" gets a link at (18, 5). "  and set owner to " moves it to 19.
    /// </summary>
    public System.Windows.Forms.LinkLabel GetLabel(bool isFirst)
    {
      System.Windows.Forms.LinkLabel linkLabel = new System.Windows.Forms.LinkLabel();
      StringBuilder stringBuilder = new StringBuilder();
      if (isFirst)
        stringBuilder.Append("then set owner to ");
      else
        stringBuilder.Append("  and set owner to ");
      string userName = string.IsNullOrEmpty(this._rulePart.Username) ? "User" : this._rulePart.Username;
      // The key "User" is what ll_LinkClicked tests, so any change must be made in both places.
      linkLabel.Links.Add(stringBuilder.Length, userName.Length, "User");
      stringBuilder.Append(userName);
      linkLabel.Text = stringBuilder.ToString();
      linkLabel.AutoSize = true;
      return linkLabel;
    }

    /// <summary>
    /// Must keep the same wording as GetLabel.
    /// </summary>
    public string GetText(bool isFirst)
    {
      string userName = string.IsNullOrEmpty(this._rulePart.Username) ? "User" : this._rulePart.Username;
      return !isFirst ? string.Format("  and set owner to {0}", userName) : string.Format("then set owner to {0}", userName);
    }

    /// <summary>
    /// "Set owner to " is 13 characters, so the link starts at 13.
    /// </summary>
    public System.Windows.Forms.LinkLabel GetGeneralLabel()
    {
      System.Windows.Forms.LinkLabel linkLabel = new System.Windows.Forms.LinkLabel();
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("Set owner to ");
      string userName = string.IsNullOrEmpty(this._rulePart.Username) ? "User" : this._rulePart.Username;
      linkLabel.Links.Add(stringBuilder.Length, userName.Length, "User");
      stringBuilder.Append(userName);
      linkLabel.Text = stringBuilder.ToString();
      linkLabel.AutoSize = true;
      return linkLabel;
    }

    public string GetGeneralText()
    {
      string userName = string.IsNullOrEmpty(this._rulePart.Username) ? "User" : this._rulePart.Username;
      return string.Format("Set owner to {0}", userName);
    }

    private void ll_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
      this._rulePart.BeginEdit();
      try
      {
        // A click on a link other than "User" returns early.
        if (e.Link.LinkData.ToString() != "User")
          return;
        using (ValueSelector valueSelector = new ValueSelector(this._rulePart.Username))
        {
          if (valueSelector.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            return;
          // The dialog's value replaces Username as returned, and EndEdit is reached only after
          // OK.
          this._rulePart.Username = valueSelector.SelectedValue;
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
