/*
 * Shows a target-type condition as sentence text and lets the user pick the type name from an enum
 * selector. The label builders put the type name, or the placeholder "Target Type" when it is
 * empty, in one link range tagged "Type". GetEventLabel attaches the click handler. The handler
 * derives the store type from the owning rule's rules set and wraps the dialog in BeginEdit, then
 * EndEdit on OK, with CancelEdit in finally.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.DeploymentRuleEngine.Conditions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    public class IsTargetOfTypeEditor : IRuleEditor
    {
        private readonly IsTargetOfType _rulePart;

        public IsTargetOfTypeEditor(IsTargetOfType rulePart)
        {
            _rulePart = rulePart;
        }

        public LinkLabel GetEventLabel(bool isFirst)
        {
            LinkLabel linkLabel = GetLabel(isFirst);
            linkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(ll_LinkClicked);
            return linkLabel;
        }

        public LinkLabel GetLabel(bool isFirst)
        {
            LinkLabel linkLabel = new LinkLabel();
            StringBuilder statement = new StringBuilder();
            if (isFirst)
            {
                statement.Append("If target is of type ");
            }
            else
            {
                statement.Append("  and target is of type ");
            }
            string value = _rulePart.TypeName;
            if (string.IsNullOrEmpty(value))
            {
                value = "Target Type";
            }
            // The range starts where the name is appended: offset 21 after "If target is of type "
            // and 24 after the two-space "and" prefix.
            linkLabel.Links.Add(statement.Length, value.Length, "Type");
            statement.Append(value);
            linkLabel.Text = statement.ToString();
            linkLabel.AutoSize = true;
            return linkLabel;
        }

        public string GetText(bool isFirst)
        {
            string value = _rulePart.TypeName;
            if (string.IsNullOrEmpty(value))
            {
                value = "target Type";
            }
            if (isFirst)
            {
                return string.Format("If target is of type {0}", value);
            }
            return string.Format("  and target is of type {0}", value);
        }
        
        public LinkLabel GetGeneralLabel()
        {
            LinkLabel linkLabel = new LinkLabel();
            StringBuilder statement = new StringBuilder();
            statement.Append("Target is of type ");
            string value = _rulePart.TypeName;
            if (string.IsNullOrEmpty(value))
            {
                value = "Target Type";
            }
            // The general prefix "Target is of type " is 18 characters, so this link starts at
            // offset 18.
            linkLabel.Links.Add(statement.Length, value.Length, "Type");
            statement.Append(value);
            linkLabel.Text = statement.ToString();
            linkLabel.AutoSize = true;
            return linkLabel;
        }

        public string GetGeneralText()
        {
            string value = _rulePart.TypeName;
            if (string.IsNullOrEmpty(value))
            {
                value = "target Type";
            }
            return string.Format("Target is of type {0}", value);
        }

        private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _rulePart.BeginEdit();
            try
            {
                // There is only one link, so no tag test is made and any click opens the selector.
                // The store type stays SharePoint unless ParentRule is a DeploymentRule whose
                // RulesSet is a DeploymentRulesSet.
                InfoStoreType sourceStoreType = InfoStoreType.SharePoint;
                DeploymentRule sourceRule = _rulePart.ParentRule as DeploymentRule;
                if (sourceRule != null && sourceRule.RulesSet is DeploymentRulesSet)
                {
                    sourceStoreType = ((DeploymentRulesSet) sourceRule.RulesSet).StoreType;
                }
                // The current TypeName, the Target location and the derived store type are passed
                // to the selector.
                using (
                    EnumSelector form = new EnumSelector(typeof (Talnelio.DE2.SPS2003.DeploymentRuleEngine.SPS2003TargetType), "Type",
                                                         _rulePart.TypeName, InfoStoreLocation.Target, sourceStoreType))
                {
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        _rulePart.TypeName = form.SelectedValue.ToString();
                        _rulePart.EndEdit();
						return;
                    }
                }
            }
            finally
            {
                // Runs on every exit, including after EndEdit when OK was chosen.
                _rulePart.CancelEdit();
            }
        }
    }
}
