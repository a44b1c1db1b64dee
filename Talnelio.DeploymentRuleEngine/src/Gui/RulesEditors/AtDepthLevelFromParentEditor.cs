/*
 * Shows a depth condition as sentence text of the form "item is at level N of parent T" and edits
 * both values through dialogs. Each of the four text builders writes the depth and then " of
 * parent ". When the depth is 0 it writes the placeholder "Level", and an empty parent type name
 * becomes "Parent Type". The label variants mark the two values as link ranges tagged "Level" and
 * "ParentType". GetEventLabel attaches the handler that routes a click by that tag to a numeric or
 * an enum selector, bracketed by BeginEdit, EndEdit and CancelEdit on the rule part.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DeploymentRuleEngine.Conditions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    public class AtDepthLevelFromParentEditor : IRuleEditor
    {
        private readonly AtDepthLevelFromParent _rulePart;

        public AtDepthLevelFromParentEditor(AtDepthLevelFromParent rulePart)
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
                statement.Append("If item is at level ");
            }
            else
            {
                statement.Append("  and item is at level ");
            }
            string value = _rulePart.Depth.ToString();
            // A depth formatted as a number is never empty, so in practice only a depth printing
            // as "0" is replaced by the placeholder.
            if (string.IsNullOrEmpty(value) || value == "0")
            {
                value = "Level";
            }
            // Offsets are taken before each append. For the first rule with Depth 3, "If item is
            // at level " is 20 characters, so the Level link is offset 20 with length 1. Adding
            // "3" and the 11-character " of parent " puts the ParentType link at offset 32.
            linkLabel.Links.Add(statement.Length, value.Length, "Level");
            statement.Append(value);
            statement.Append(" of parent ");
            string parentTypeName = _rulePart.ParentTypeName;
            if (string.IsNullOrEmpty(parentTypeName))
            {
                parentTypeName = "Parent Type";
            }
            linkLabel.Links.Add(statement.Length, parentTypeName.Length, "ParentType");
            statement.Append(parentTypeName);
            linkLabel.Text = statement.ToString();
            linkLabel.AutoSize = true;
            return linkLabel;
        }

        public string GetText(bool isFirst)
        {
            StringBuilder statement = new StringBuilder();
            if (isFirst)
            {
                statement.Append("If item is at level ");
            }
            else
            {
                statement.Append("  and item is at level ");
            }
            string value = _rulePart.Depth.ToString();
            if (string.IsNullOrEmpty(value) || value == "0")
            {
                value = "Level";
            }
            statement.Append(value);
            statement.Append(" of parent ");
            string parentTypeName = _rulePart.ParentTypeName;
            if (string.IsNullOrEmpty(parentTypeName))
            {
                parentTypeName = "Parent Type";
            }
            statement.Append(parentTypeName);
            return statement.ToString();
        }
        
        public LinkLabel GetGeneralLabel()
        {
            LinkLabel linkLabel = new LinkLabel();
            StringBuilder statement = new StringBuilder();
            statement.Append("Item is at level ");
            string value = _rulePart.Depth.ToString();
            if (string.IsNullOrEmpty(value) || value == "0")
            {
                value = "Level";
            }
            linkLabel.Links.Add(statement.Length, value.Length, "Level");
            statement.Append(value);
            statement.Append(" of parent ");
            string parentTypeName = _rulePart.ParentTypeName;
            if (string.IsNullOrEmpty(parentTypeName))
            {
                parentTypeName = "Parent Type";
            }
            linkLabel.Links.Add(statement.Length, parentTypeName.Length, "ParentType");
            statement.Append(parentTypeName);
            linkLabel.Text = statement.ToString();
            linkLabel.AutoSize = true;
            return linkLabel;
        }
        
        public string GetGeneralText()
        {
            StringBuilder statement = new StringBuilder();
            statement.Append("Item is at level ");
            string value = _rulePart.Depth.ToString();
            if (string.IsNullOrEmpty(value) || value == "0")
            {
                value = "Level";
            }
            statement.Append(value);
            statement.Append(" of parent ");
            string parentTypeName = _rulePart.ParentTypeName;
            if (string.IsNullOrEmpty(parentTypeName))
            {
                parentTypeName = "Parent Type";
            }
            statement.Append(parentTypeName);
            return statement.ToString();
        }

        private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _rulePart.BeginEdit();
            try
            {
                if (e.Link.LinkData.ToString() == "Level")
                {
                    using (NumericValueSelector form = new NumericValueSelector(_rulePart.Depth, false, 1, 50))
                    {
                        if (form.ShowDialog() == DialogResult.OK)
                        {
                            // The cast unboxes SelectedValue, so it must hold a boxed int;
                            // otherwise an InvalidCastException leaves the method after CancelEdit
                            // runs in finally.
                            _rulePart.Depth = (int)form.SelectedValue;
                            _rulePart.EndEdit();
                            return;
                        }
                    }
                } 
                
                // A cancelled Level dialog falls through to here, but this tag test then fails, so
                // one click opens at most one dialog.
                if (e.Link.LinkData.ToString() == "ParentType")
                {

                    // If the parent rule's RulesSet is not a DeploymentRulesSet, the as-cast
                    // yields null and the selector gets the SharePoint store type. ParentRule
                    // itself is dereferenced without a check, so it must be set before this link
                    // is clicked.
                    Talnelio.DE2.SPS2003.DeploymentRuleEngine.DeploymentRulesSet deploymentRulesSet = _rulePart.ParentRule.RulesSet as Talnelio.DE2.SPS2003.DeploymentRuleEngine.DeploymentRulesSet;
                    
                    using (EnumSelector form = new EnumSelector(typeof(Talnelio.DE2.SPS2003.DeploymentRuleEngine.SPS2003SourceType), "Type", _rulePart.ParentTypeName,Talnelio.DE2.BusinessLogic.InfoStoreLocation.Target,(deploymentRulesSet == null)?Talnelio.DE2.BusinessLogic.InfoStoreType.SharePoint: deploymentRulesSet.StoreType))
                    {
                        if (form.ShowDialog() == DialogResult.OK)
                        {
                            _rulePart.ParentTypeName = form.SelectedValue.ToString();
                            _rulePart.EndEdit();
							return;
                        }
                    }
                }
            }
            finally
            {
                // Runs on every exit, including after EndEdit on a confirmed dialog and when
                // neither tag matched.
                _rulePart.CancelEdit();
            }
        }
    }
}
