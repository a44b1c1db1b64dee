using System;
using System.Text;
using System.Windows.Forms;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.DeploymentRuleEngine.Conditions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    /// <summary>
    /// This rule part editor allows to edit IsSourceParentOfType parts
    /// </summary>
    public class IsSourceParentOfTypeEditor : IRuleEditor
    {
        /// <summary>
        /// Editor for specific IsSourceOfType rule part object
        /// </summary>
        private readonly IsSourceOfType _rulePart;

        /// <summary>
        /// Initializes a new instance of the <see cref="IsSourceParentOfTypeEditor"/> class.
        /// </summary>
        /// <param name="rulePart">The rule part for editing.</param>
        public IsSourceParentOfTypeEditor(IsSourceParentOfType rulePart)
        {
            // Every label and text below reads this field, and the click handler writes to it.
            _rulePart = rulePart;
        }

        #region IRuleEditor Members

        /// <summary>
        /// Gets the link label which allows to edit the rule part.
        /// Label label has LinkClicked event already set with handled.
        /// </summary>
        /// <param name="isFirst">Determines whether a target rule part is first in rule sequence.</param>
        /// <returns>Label for target rule part</returns>
        public LinkLabel GetEventLabel(bool isFirst)
        {
            // Each call returns a new label with its own handler. GetLabel alone leaves
            // subscribing to the caller.
            var result = GetLabel(isFirst);

            // Add event handler, for mouse click
            result.LinkClicked += ll_LinkClicked;

            return result;
        }

        /// <summary>
        /// Gets the link label which allows to edit the rule part.
        /// Client must subscribe on LinkClicked event by itself.
        /// </summary>
        /// <param name="isFirst">Determines whether a target rule part is first in rule sequence.</param>
        /// <returns>Label for target rule part</returns>
        public LinkLabel GetLabel(bool isFirst)
        {
            // The link starts at sb.Length before the type is appended. With the first prefix (28
            // chars) and the placeholder, the link is (28, 11).
            LinkLabel result = new LinkLabel();
            StringBuilder sb = new StringBuilder();
            if (isFirst)
            {
                sb.Append("If source parent is of type ");
            }
            else
            {
                sb.Append("  and source parent is of type ");
            }

            var srcType = _rulePart.TypeName;
            // An empty type shows a placeholder so the link always has text to click on.
            if (string.IsNullOrEmpty(srcType))
            {
                srcType = "Source Type";
            }

            // "Type" is link data only; the handler opens the same selector for any link.
            result.Links.Add(sb.Length, srcType.Length, "Type");
            sb.Append(srcType);

            result.Text = sb.ToString();
            result.AutoSize = true;
            return result;
        }

        /// <summary>
        /// Plain text string, which describes a rule part.
        /// </summary>
        /// <param name="isFirst">Determines whether a target rule part is first in rule sequence.</param>
        /// <returns>Text with description</returns>
        public string GetText(bool isFirst)
        {
            var srcType = _rulePart.TypeName;
            if (string.IsNullOrEmpty(srcType))
            {
                srcType = "source Type";
            }

            if (isFirst)
            {
                return string.Format("If source parent is of type {0}", srcType);
            }
            return string.Format("  and source parent is of type {0}", srcType);
        }

        /// <summary>
        /// Gets the link label which allows to edit the rule part.
        /// Label label has LinkClicked event already set with handled.
        /// </summary>
        /// <returns>Label for target rule part</returns>
        public LinkLabel GetGeneralLabel()
        {
            LinkLabel result = new LinkLabel();
            StringBuilder sb = new StringBuilder();
            sb.Append("Source parent is of type ");

            var srcType = _rulePart.TypeName;
            if (string.IsNullOrEmpty(srcType))
            {
                srcType = "Source Type";
            }

            result.Links.Add(sb.Length, srcType.Length, "Type");
            sb.Append(srcType);

            result.Text = sb.ToString();
            result.AutoSize = true;
            return result;
        }

        /// <summary>
        /// Plain text string, which describes a rule part.
        /// </summary>
        /// <returns>Text with description</returns>
        public string GetGeneralText()
        {
            var srcType = _rulePart.TypeName;
            if (string.IsNullOrEmpty(srcType))
            {
                srcType = "source Type";
            }

            return string.Format("Source parent is of type {0}", srcType);
        }

        #endregion

        /// <summary>
        /// Handles the LinkClicked event of the ll control.
        /// Is used to limit number of dialogs per target rule part (single in this case).
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="LinkLabelLinkClickedEventArgs"/> instance containing the event data.</param>
        private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Every path, including a cancelled dialog and an exception, reaches the CancelEdit in
            // finally. EndEdit runs only after OK.
            _rulePart.BeginEdit();
            try
            {
                // Find out the data source
                InfoStoreType storeType = InfoStoreType.Unknown;
                var rule = _rulePart.ParentRule as DeploymentRule;
                if (rule != null)
                {
                    var set = rule.RulesSet as DeploymentRulesSet;
                    if (set != null)
                    {
                        storeType = set.StoreType;
                    }
                }

                using (EnumSelector selector = new EnumSelector(typeof(SPS2003SourceType),
                    "Type",
                    _rulePart.TypeName,
                    InfoStoreLocation.Source,
                    storeType))
                {
                    if (selector.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }

                    // The selection is stored as text from ToString(), and GetLabel and GetText
                    // show that text as is.
                    _rulePart.TypeName = selector.SelectedValue.ToString();
                    _rulePart.EndEdit();
                }
            }
            finally
            {
                _rulePart.CancelEdit();
            }
        }
    }
}
