/*
 * Renders a condition that compares an option of the expected parent to a value, as a link-label
 * sentence or as plain text, and edits that condition through dialogs. GetLabel and
 * GetGeneralLabel build their text in a StringBuilder, and each link's offset is the builder's
 * length just before that link's text is appended. GetText and GetGeneralText give the same
 * wording without links. GetEventLabel attaches the click handler to a fresh GetLabel result. The
 * handler brackets each dialog with BeginEdit and EndEdit, and calls CancelEdit in a finally
 * block; a label's text is fixed when it is built, and nothing here rewrites it after an edit.
 */
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DeploymentRuleEngine.Conditions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    /// <summary>
    /// Same layout as the deployment option editor, but for the expected parent's option. It uses
    /// the same link tags "PropertyName" and "Value".
    /// </summary>
    public class IsNewParentDeploymentPropertyValueEditor : IRuleEditor
    {
        /// <summary>
        /// The one condition instance that every rendering method reads and the click handler
        /// changes.
        /// </summary>
        private readonly IsNewParentDeploymentPropertyValue _rulePart;

        public IsNewParentDeploymentPropertyValueEditor(IsNewParentDeploymentPropertyValue rulePart)
        {
            _rulePart = rulePart;
        }

        #region IRuleEditor Members

        public LinkLabel GetEventLabel(bool isFirst)
        {
            var label = GetLabel(isFirst);
            // Only labels from this method respond to clicks. Each call builds a new label, so the
            // handler is never attached twice to the same control.
            label.LinkClicked += ll_LinkClicked;
            return label;
        }

        public LinkLabel GetLabel(bool isFirst)
        {
            var sb = new System.Text.StringBuilder();
            var ll = new LinkLabel();

            if (isFirst)
                sb.Append("If parent deployment option '");
            else
                sb.Append("  and parent deployment option '");

            // An Undefined property shows the "Property Name" placeholder, so the link is never
            // empty.
            string pnText = (_rulePart.PropertyName == DE2.SPS2003.DeploymentRuleEngine.PropertyName.Invalid) ? "Property Name" : Talnelio.Common.EnumDisplayNameAttribute.GetDisplayName(_rulePart.PropertyName);
            // The offset is read before appending. For example, "If parent deployment option '"
            // gives 29.
            ll.Links.Add(sb.Length, pnText.Length, "PropertyName");
            sb.Append(pnText);

            // Worked offsets: the 29-character prefix plus "Property Name" (13) plus "' equals "
            // (9) gives 51, which is where the Value link starts.
            sb.Append("' equals ");

            // Null or empty text falls back to "Value" so the second link always has a length.
            string valText = (_rulePart.Value != null) ? _rulePart.Value.ToString() : "Value";
            if (string.IsNullOrEmpty(valText))
                valText = "Value";
            // The Value link always comes after the PropertyName link, so the two links never
            // overlap.
            ll.Links.Add(sb.Length, valText.Length, "Value");
            sb.Append(valText);

            ll.Text = sb.ToString();
            ll.AutoSize = true;

            return ll;
        }

        public string GetText(bool isFirst)
        {
            // The plain-text forms must keep the same wording and fallbacks as the label forms, or
            // the list text and the clickable sentence will differ.
            string pnText = (_rulePart.PropertyName == DE2.SPS2003.DeploymentRuleEngine.PropertyName.Invalid) ? "Property Name" : Talnelio.Common.EnumDisplayNameAttribute.GetDisplayName(_rulePart.PropertyName);

            string valText = (_rulePart.Value != null) ? _rulePart.Value.ToString() : "Value";
            if (string.IsNullOrEmpty(valText))
                valText = "Value";

            if (isFirst)
                return string.Format("If parent deployment option '{0}' equals {1}", pnText, valText);

            return string.Format("  and parent deployment option '{0}' equals {1}", pnText, valText);
        }

        public LinkLabel GetGeneralLabel()
        {
            var sb = new System.Text.StringBuilder();
            var ll = new LinkLabel();

            // The general form has no first/later variant. This 26-character prefix puts the
            // PropertyName link at offset 26.
            sb.Append("Parent deployment option '");

            string pnText = (_rulePart.PropertyName == DE2.SPS2003.DeploymentRuleEngine.PropertyName.Invalid) ? "Property Name" : Talnelio.Common.EnumDisplayNameAttribute.GetDisplayName(_rulePart.PropertyName);
            ll.Links.Add(sb.Length, pnText.Length, "PropertyName");
            sb.Append(pnText);

            sb.Append("' equals ");

            string valText = (_rulePart.Value != null) ? _rulePart.Value.ToString() : "Value";
            if (string.IsNullOrEmpty(valText))
                valText = "Value";
            ll.Links.Add(sb.Length, valText.Length, "Value");
            sb.Append(valText);

            ll.Text = sb.ToString();
            ll.AutoSize = true;

            return ll;
        }

        public string GetGeneralText()
        {
            string pnText = (_rulePart.PropertyName == DE2.SPS2003.DeploymentRuleEngine.PropertyName.Invalid) ? "Property Name" : Talnelio.Common.EnumDisplayNameAttribute.GetDisplayName(_rulePart.PropertyName);

            string valText = (_rulePart.Value != null) ? _rulePart.Value.ToString() : "Value";
            if (string.IsNullOrEmpty(valText))
                valText = "Value";

            // This matches GetGeneralLabel character for character, only without links.
            return string.Format("Parent deployment option '{0}' equals {1}", pnText, valText);
        }


        #endregion

        /// <summary>
        /// Dispatch is on the LinkData tag set in GetLabel. The strings must stay identical in both
        /// places.
        /// </summary>
        private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _rulePart.BeginEdit();
            try
            {
                if (e.Link.LinkData.ToString() == "PropertyName")
                {
                    string currentVal;
                    // The selector expects the enum identifier, and empty when the property is
                    // Undefined.
                    if (_rulePart.PropertyName != DE2.SPS2003.DeploymentRuleEngine.PropertyName.Invalid)
                        currentVal = _rulePart.PropertyName.ToString();
                    else
                        currentVal = string.Empty;

                    // The result is cast straight to the enum. If that cast throws, the exception
                    // still passes through the finally block, so the edit is cancelled.
                    using (var es = new EnumSelector(typeof(DE2.SPS2003.DeploymentRuleEngine.PropertyName),
                        "Property",
                        currentVal))
                    {
                        if (es.ShowDialog() != DialogResult.OK)
                            return;

                        // The rule is changed only after OK. Otherwise the finally block cancels
                        // the edit.
                        _rulePart.PropertyName = ((DE2.SPS2003.DeploymentRuleEngine.PropertyName)es.SelectedValue);
                        _rulePart.EndEdit();
                    }
                    return;
                }

                if (e.Link.LinkData.ToString() == "Value")
                {
                    // The value selector is given the whole condition, not just its current Value.
                    using (var vs = new ValueSelector(_rulePart))
                    {
                        if (vs.ShowDialog() != DialogResult.OK)
                            return;

                        // The dialog's result is stored as is, with no conversion or check against
                        // the chosen property.
                        _rulePart.Value = vs.SelectedValue;
                        _rulePart.EndEdit();
                    }
                    return;
                }
            }
            finally
            {
                // This also runs after a successful EndEdit, and when neither link tag matched, so
                // the committed change has to survive a following CancelEdit.
                _rulePart.CancelEdit();
            }
        }
    }
}
