/*
 * Shows a deploy-as-type rule part as a "then" or "and" clause or as a standalone sentence, in
 * plain text or as a link label whose link covers the type name. Every display method shows the
 * word "Type" when TypeName is null or empty, so a blank part still shows a clickable placeholder.
 * GetEventLabel adds the click handler to a label from GetLabel. GetGeneralLabel returns a label
 * with a link region but no handler. The handler opens an enum picker whose allowed values depend
 * on the owning rule set's store type, and writes the choice back between BeginEdit and EndEdit.
 */
using System;
using System.Text;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DeploymentRuleEngine.Actions;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
  public class SetDeployAsTypeEditor : IRuleEditor
  {
    private readonly SetDeployAsType _rulePart;

    public SetDeployAsTypeEditor(SetDeployAsType rulePart)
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
    /// The link starts at the builder length taken before the name is appended, so it covers
    /// exactly the name. "then deploy as " is 15 characters, so an empty TypeName gives a link at
    /// (15, 4) over "Type". The "  and deploy as " prefix is one character longer and moves it to
    /// 16.
    /// </summary>
    public System.Windows.Forms.LinkLabel GetLabel(bool isFirst)
    {
      System.Windows.Forms.LinkLabel linkLabel = new System.Windows.Forms.LinkLabel();
      StringBuilder stringBuilder = new StringBuilder();
      if (isFirst)
        stringBuilder.Append("then deploy as ");
      else
        stringBuilder.Append("  and deploy as ");
      string typeName = this._rulePart.TypeName;
      if (string.IsNullOrEmpty(typeName))
        typeName = "Type";
      linkLabel.Links.Add(stringBuilder.Length, typeName.Length, "Type");
      stringBuilder.Append(typeName);
      linkLabel.Text = stringBuilder.ToString();
      linkLabel.AutoSize = true;
      return linkLabel;
    }

    /// <summary>
    /// Uses the same wording as GetLabel but without a link, so the two texts only match if they
    /// are changed together.
    /// </summary>
    public string GetText(bool isFirst)
    {
      string typeName = this._rulePart.TypeName;
      if (string.IsNullOrEmpty(typeName))
        typeName = "Type";
      return !isFirst ? string.Format("  and deploy as {0}", typeName) : string.Format("then deploy as {0}", typeName);
    }

    /// <summary>
    /// This form has no then/and prefix. "Deploy as " is 10 characters, so the link starts at 10.
    /// </summary>
    public System.Windows.Forms.LinkLabel GetGeneralLabel()
    {
      System.Windows.Forms.LinkLabel linkLabel = new System.Windows.Forms.LinkLabel();
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("Deploy as ");
      string typeName = this._rulePart.TypeName;
      if (string.IsNullOrEmpty(typeName))
        typeName = "Type";
      linkLabel.Links.Add(stringBuilder.Length, typeName.Length, "Type");
      stringBuilder.Append(typeName);
      linkLabel.Text = stringBuilder.ToString();
      linkLabel.AutoSize = true;
      return linkLabel;
    }

    public string GetGeneralText()
    {
      string typeName = this._rulePart.TypeName;
      if (string.IsNullOrEmpty(typeName))
        typeName = "Type";
      return string.Format("Deploy as {0}", typeName);
    }

    /// <summary>
    /// The labels carry a single link, and this handler does not check LinkData.
    /// </summary>
    private void ll_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
      this._rulePart.BeginEdit();
      try
      {
        // When the owning rule set is not a DeploymentRulesSet, InfoStoreType.Local is passed as
        // the allowed store type.
        InfoStoreType legalValueType = !(this._rulePart.ParentRule.RulesSet is DeploymentRulesSet parentRule) ? InfoStoreType.Local : parentRule.StoreType;
        using (EnumSelector enumSelector = new EnumSelector(typeof (TargetType), "Type", this._rulePart.TypeName, InfoStoreLocation.Source, legalValueType))
        {
          if (enumSelector.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            return;
          // The enum value is stored as its name string, which is what the display methods later
          // show.
          this._rulePart.TypeName = enumSelector.SelectedValue.ToString();
          this._rulePart.EndEdit();
        }
      }
      finally
      {
        // This runs on every exit from the handler: a dismissed picker, an exception, and also
        // after EndEdit.
        this._rulePart.CancelEdit();
      }
    }
  }
}
