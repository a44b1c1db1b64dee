/*
 * Shows and edits a rule condition that compares a named deployment option with a value. All four
 * rendering methods use the same placeholders: an Invalid property name shows as "Property Name",
 * and a null or empty value shows as "Value". The label builders add each link at the builder's
 * current length just before appending its text. This gives two links whose data keys,
 * "PropertyName" and "Value", tell the click handler which selector dialog to open. A confirmed
 * choice is written to the condition between BeginEdit and EndEdit, and CancelEdit follows in
 * every case.
 */
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DeploymentRuleEngine.Conditions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    public class IsDeploymentPropertyValueEditor : IRuleEditor
    {
        private readonly IsDeploymentPropertyValue _rulePart;

        public IsDeploymentPropertyValueEditor(IsDeploymentPropertyValue rulePart)
        {
            _rulePart = rulePart;
        }

        #region IRuleEditor Members

        public LinkLabel GetEventLabel(bool isFirst)
        {
            var label = GetLabel(isFirst);
            label.LinkClicked += ll_LinkClicked;
            return label;
        }

        public LinkLabel GetLabel(bool isFirst)
        {
            var sb = new System.Text.StringBuilder();
            var ll = new LinkLabel();

            if (isFirst)
                sb.Append("If deployment option '");
            else
                sb.Append("  and deployment option '");

            // The label shows the enum's display name rather than the member name, and the Invalid
            // member gets the placeholder instead.
            string pnText = (_rulePart.PropertyName == DE2.SPS2003.DeploymentRuleEngine.PropertyName.Invalid) ? "Property Name" : Talnelio.Common.EnumDisplayNameAttribute.GetDisplayName(_rulePart.PropertyName);
            // The link start is the prefix length: "If deployment option '" is 22 characters, so
            // the name link starts at offset 22, just inside the opening quote.
            ll.Links.Add(sb.Length, pnText.Length, "PropertyName");
            sb.Append(pnText);

            sb.Append("' equals ");

            string valText = (_rulePart.Value != null) ? _rulePart.Value.ToString() : "Value";
            // A value whose ToString returns an empty string also falls back to the placeholder,
            // so the Value link never has zero length.
            if (string.IsNullOrEmpty(valText))
                valText = "Value";
            // The offset is taken after "' equals " has been appended, so the link begins right
            // after the space that follows the closing quote.
            ll.Links.Add(sb.Length, valText.Length, "Value");
            sb.Append(valText);

            ll.Text = sb.ToString();
            ll.AutoSize = true;

            return ll;
        }

        public string GetText(bool isFirst)
        {
            string pnText = (_rulePart.PropertyName == DE2.SPS2003.DeploymentRuleEngine.PropertyName.Invalid) ? "Property Name" : Talnelio.Common.EnumDisplayNameAttribute.GetDisplayName(_rulePart.PropertyName);

            string valText = (_rulePart.Value != null) ? _rulePart.Value.ToString() : "Value";
            if (string.IsNullOrEmpty(valText))
                valText = "Value";

            if (isFirst)
                return string.Format("If deployment option '{0}' equals {1}", pnText, valText);

            return string.Format("  and deployment option '{0}' equals {1}", pnText, valText);
        }

        public LinkLabel GetGeneralLabel()
        {
            var sb = new System.Text.StringBuilder();
            var ll = new LinkLabel();

            sb.Append("Deployment option '");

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

            return string.Format("Deployment option '{0}' equals {1}", pnText, valText);
        }

        #endregion

        private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _rulePart.BeginEdit();
            try
            {
                // LinkData is the key given when the link was added. Any other key reaches neither
                // branch, and only the finally block runs.
                if (e.Link.LinkData.ToString() == "PropertyName")
                {
                    string currentVal;
                    // The selector receives the enum member name from ToString, not the display
                    // name shown on the label. An Invalid property passes an empty string instead.
                    if (_rulePart.PropertyName != DE2.SPS2003.DeploymentRuleEngine.PropertyName.Invalid)
                        currentVal = _rulePart.PropertyName.ToString();
                    else
                        currentVal = string.Empty;

                    using (var es = new EnumSelector(typeof(DE2.SPS2003.DeploymentRuleEngine.PropertyName),
                        "Property",
                        currentVal))
                    {
                        if (es.ShowDialog() != DialogResult.OK)
                            return;

                        _rulePart.PropertyName = ((DE2.SPS2003.DeploymentRuleEngine.PropertyName)es.SelectedValue);
                        _rulePart.EndEdit();
                    }
                    return;
                }

                if (e.Link.LinkData.ToString() == "Value")
                {
                    // The value selector is given the whole condition, not just its current value.
                    using (var vs = new ValueSelector(_rulePart))
                    {
                        if (vs.ShowDialog() != DialogResult.OK)
                            return;

                        _rulePart.Value = vs.SelectedValue;
                        _rulePart.EndEdit();
                    }
                    return;
                }
            }
            finally
            {
                // Reached after either EndEdit, after either early return on a dismissed dialog,
                // and when a LinkData key matches neither branch.
                _rulePart.CancelEdit();
            }
        }
    }
}
