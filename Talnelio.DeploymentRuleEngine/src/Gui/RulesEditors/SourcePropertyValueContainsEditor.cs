/*
 * Describes a condition that a source item's property contains a value, either as text or as a
 * LinkLabel with two clickable parts, and edits each part through a ValueSelector. When null or
 * empty, the property name shows as Property Name and the value shows as Value in all four display
 * methods. GetEventLabel adds the click handler. That handler picks the field to edit from the
 * link's data key and wraps the change in BeginEdit, with CancelEdit in a finally block.
 */
namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
	using System.Text;
	using System.Windows.Forms;
	using Common.RuleEngine.Gui;
	using Conditions;

	public class SourcePropertyValueContainsEditor : IRuleEditor
	{
		/// <summary>
		/// The condition being displayed; the click handler writes the selected values into it
		/// directly.
		/// </summary>
		private readonly SourcePropertyValueContains _rulePart;

		public SourcePropertyValueContainsEditor(SourcePropertyValueContains rulePart)
		{
			this._rulePart = rulePart;
		}

		public LinkLabel GetEventLabel(bool isFirst)
		{
			LinkLabel ll = this.GetLabel(isFirst);
			ll.LinkClicked += this.ll_LinkClicked;
			return ll;
		}

		public LinkLabel GetLabel(bool isFirst)
		{
			LinkLabel ll = new LinkLabel();
			StringBuilder sb = new StringBuilder();

			if (isFirst)
			{
				sb.Append("If source item's '");
			}
			else
			{
				sb.Append("  and source item's '");
			}

			string propertyDisplayName = string.IsNullOrEmpty(this._rulePart.PropertyDisplayName) ? "Property Name" : this._rulePart.PropertyDisplayName;
			// The start is taken before the name is appended, so the link covers only the name:
			// for the name Title after "If source item's '", it spans characters 18 to 22.
			ll.Links.Add(sb.Length, propertyDisplayName.Length, "PropertyDisplayName");
			sb.Append(propertyDisplayName);

			sb.Append("' property contains '");

			// The ?? operator handles null and the check below handles an empty string, so both
			// show Value.
			string propertyValue = this._rulePart.Value ?? "Value";
			if (string.IsNullOrEmpty(propertyValue))
			{
				propertyValue = "Value";
			}

			// Continuing the example with the value Draft, the 21 fixed characters push this link
			// to start at 44, with length 5.
			ll.Links.Add(sb.Length, propertyValue.Length, "Value");
			sb.Append(propertyValue);

			sb.Append("'");

			ll.Text = sb.ToString();
			ll.AutoSize = true;

			return ll;
		}

		public string GetText(bool isFirst)
		{
			string propertyDisplayName = string.IsNullOrEmpty(this._rulePart.PropertyDisplayName) ? "Property Name" : this._rulePart.PropertyDisplayName;

			string propertyValue = this._rulePart.Value ?? "Value";
			if (string.IsNullOrEmpty(propertyValue))
			{
				propertyValue = "Value";
			}

			if (isFirst)
			{
				return string.Format("If source item's '{0}' property contains '{1}'", propertyDisplayName, propertyValue);
			}
			else
			{
				return string.Format("  and source item's '{0}' property contains '{1}'", propertyDisplayName, propertyValue);
			}
		}

		public LinkLabel GetGeneralLabel()
		{
			LinkLabel ll = new LinkLabel();
			StringBuilder sb = new StringBuilder();

			sb.Append("Source item's '");

			string propertyDisplayName = string.IsNullOrEmpty(this._rulePart.PropertyDisplayName) ? "Property Name" : this._rulePart.PropertyDisplayName;
			ll.Links.Add(sb.Length, propertyDisplayName.Length, "PropertyDisplayName");
			sb.Append(propertyDisplayName);

			sb.Append("' property contains '");

			string propertyValue = this._rulePart.Value ?? "Value";
			if (string.IsNullOrEmpty(propertyValue))
			{
				propertyValue = "Value";
			}

			ll.Links.Add(sb.Length, propertyValue.Length, "Value");
			sb.Append(propertyValue);

			sb.Append("'");

			ll.Text = sb.ToString();
			ll.AutoSize = true;

			return ll;
		}

		public string GetGeneralText()
		{
			string propertyDisplayName = string.IsNullOrEmpty(this._rulePart.PropertyDisplayName) ? "Property Name" : this._rulePart.PropertyDisplayName;

			string propertyValue = this._rulePart.Value ?? "Value";
			if (string.IsNullOrEmpty(propertyValue))
			{
				propertyValue = "Value";
			}

			return string.Format("Source item's '{0}' property contains '{1}'", propertyDisplayName, propertyValue);
		}

		private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			this._rulePart.BeginEdit();

			try
			{
				// The keys compared here must match those given to Links.Add; an unmatched key
				// does nothing except BeginEdit and CancelEdit.
				if (e.Link.LinkData.ToString() == "PropertyDisplayName")
				{
					using (ValueSelector vs = new ValueSelector(this._rulePart.PropertyDisplayName))
					{
						if (vs.ShowDialog() != DialogResult.OK)
						{
							// Leaving without OK skips EndEdit; the finally block still calls
							// CancelEdit.
							return;
						}

						this._rulePart.PropertyDisplayName = vs.SelectedValue;

						this._rulePart.EndEdit();
						return;
					}
				}
				else if (e.Link.LinkData.ToString() == "Value")
				{
					using (ValueSelector vs = new ValueSelector(this._rulePart.Value))
					{
						if (vs.ShowDialog() != DialogResult.OK)
						{
							return;
						}

						this._rulePart.Value = vs.SelectedValue;

						this._rulePart.EndEdit();
						return;
					}
				}
			}
			finally
			{
				// Reached on every path, including after EndEdit.
				this._rulePart.CancelEdit();
			}
		}
	}
}
