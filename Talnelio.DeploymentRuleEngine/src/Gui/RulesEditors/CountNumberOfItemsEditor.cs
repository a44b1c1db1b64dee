/*
 * Renders a CountNumberOfItems condition as a sentence with four clickable spans: operator, count,
 * recursion and container counting. A click on a span opens a dialog that edits the condition.
 * GetLabel tags each span with a key string, GetEventLabel wires ll_LinkClicked to that label, and
 * the handler dispatches on the key, so the keys in the label builders and the handler must match.
 * GetText repeats GetLabel's wording without links. Each edit calls BeginEdit, then EndEdit after
 * an accepted dialog, with CancelEdit in a finally block.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.DeploymentRuleEngine.Conditions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
	/// <summary>
	/// Summary description for CountNumberOfItemsEditor.
	/// </summary>
	public class CountNumberOfItemsEditor : IRuleEditor
	{
		/// <summary>
		/// Every label and text reads the current values of this condition, so a label shows the
		/// state at the moment it was built.
		/// </summary>
		private readonly CountNumberOfItems _rulePart;
		public CountNumberOfItemsEditor(CountNumberOfItems rulePart)
		{
			_rulePart = rulePart;
		}

		#region IRuleEditor Members

		/// <summary>
		/// Only labels built here respond to clicks; a label from GetLabel alone shows links that
		/// do nothing.
		/// </summary>
		public LinkLabel GetEventLabel(bool isFirst)
		{
			LinkLabel label = GetLabel(isFirst);
			label.LinkClicked += ll_LinkClicked;
			return label;
		}

		public LinkLabel GetLabel(bool isFirst)
		{
			LinkLabel label = new LinkLabel();
			StringBuilder sb = new StringBuilder();
			if (isFirst)
			{
				sb.Append("If number of subitems ");
			}
			else
			{
				sb.Append("  and number of subitems ");
			}

			string compOperator = EnumDisplayNameAttribute.GetDisplayName(_rulePart.ComparerOperator);
			// Each link starts at the builder's length before the append, so it covers exactly the
			// text appended next: 22 after "If number of subitems " and 25 after the "  and"
			// prefix.
			label.Links.Add(sb.Length, compOperator.Length, "ComparerOperator");
			sb.Append(compOperator);
			sb.Append(" ");
			
			// -1 marks an unset count, and any value below zero shows the "Number" placeholder
			// instead of a figure.
			string number = _rulePart.NumberOfItems > -1 ? _rulePart.NumberOfItems.ToString() : "Number";
			if (string.IsNullOrEmpty(number))
				number = "Number";
			label.Links.Add(sb.Length, number.Length, "Number");
			sb.Append(number);
			sb.Append(" ");
			string subFolders = _rulePart.SubFolders ? "including items under sub-containers (recursively)" : "not including items under sub-containers";
			label.Links.Add(sb.Length, subFolders.Length, "SubFolders");
			sb.Append(subFolders);
			sb.Append(" and ");
			string subContainers = _rulePart.CountSubContainersAsChildren ? "count sub-containers as items" : "do not count sub-containers as items";
			label.Links.Add(sb.Length, subContainers.Length, "CountSubContainers");
			sb.Append(subContainers);
			label.Text = sb.ToString();
			label.AutoSize = true;
			return label;
		}

		/// <summary>
		/// Keep this wording in step with GetLabel so the plain text and the link label read alike.
		/// </summary>
		public string GetText(bool isFirst)
		{
			StringBuilder sb = new StringBuilder();
			if (isFirst)
			{
				sb.Append("If number of subitems ");
			}
			else
			{
				sb.Append("  and number of subitems ");
			}

			string compOperator = EnumDisplayNameAttribute.GetDisplayName(_rulePart.ComparerOperator);
			sb.Append(compOperator);
			sb.Append(" ");
			
			string number = _rulePart.NumberOfItems > -1 ? _rulePart.NumberOfItems.ToString() : "Number";
			if (string.IsNullOrEmpty(number))
				number = "Number";
			sb.Append(number);
			sb.Append(" ");
			string subFolders = _rulePart.SubFolders ? "including items under sub-containers (recursively)" : "not including items under sub-containers";
			sb.Append(subFolders);
			sb.Append(" and ");
			string subContainers = _rulePart.CountSubContainersAsChildren ? "count sub-containers as items" : "do not count sub-containers as items";
			sb.Append(subContainers);
			return sb.ToString();
		}
		public LinkLabel GetGeneralLabel()
		{
			LinkLabel label = new LinkLabel();
			var sb = new StringBuilder();
			sb.Append("Number of subitems ");

			// The operator is a fixed placeholder here, while the count and both flags still come
			// from the rule part.
			var compOperator = "Greater/Equals/Less than";
			label.Links.Add(sb.Length, compOperator.Length, "ComparerOperator");
			sb.Append(compOperator);
			sb.Append(" ");

			var number = _rulePart.NumberOfItems > -1 ? _rulePart.NumberOfItems.ToString() : "Number";
			if (string.IsNullOrEmpty(number))
				number = "Number";
			label.Links.Add(sb.Length, number.Length, "Number");
			sb.Append(number);
			sb.Append(" ");
			var subFolders = _rulePart.SubFolders ? "including items under sub-containers (recursively)" : "not including items under sub-containers";
			label.Links.Add(sb.Length, subFolders.Length, "SubFolders");
			sb.Append(subFolders);
			sb.Append(" and ");
			var subContainers = _rulePart.CountSubContainersAsChildren ? "count sub-containers as items" : "do not count sub-containers as items";
			label.Links.Add(sb.Length, subContainers.Length, "CountSubContainers");
			sb.Append(subContainers);
			label.Text = sb.ToString();
			label.AutoSize = true;
			return label;
		}

		/// <summary>
		/// A fixed sentence that ignores the rule part's current values.
		/// </summary>
		public string GetGeneralText()
		{
			return "Number of subitems Greater/Equals/Less than Number not including items under sub-containers and count sub-containers as items";
		}
		#endregion

		private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// The finally block calls CancelEdit on every exit: after EndEdit, on the early return
			// from a dialog that was not accepted, and on an exception.
			_rulePart.BeginEdit();
			try
			{
				if (e.Link.LinkData.ToString() == "ComparerOperator")
				{
					using (EnumSelector es = new EnumSelector(typeof(Talnelio.DE2.SPS2003.DeploymentRuleEngine.ComparerOperator), "Operator", _rulePart.ComparerOperator.ToString()))
					{
						if (es.ShowDialog() != DialogResult.OK)
						{
							return;
						}
						_rulePart.ComparerOperator = (ComparerOperator)es.SelectedValue;
						_rulePart.EndEdit();
					}
				}
				else if (e.Link.LinkData.ToString() == "Number")
				{
					// An unset count (-1) opens the dialog with an empty box rather than "-1".
					var numberOfItems = string.Empty;
					if (_rulePart.NumberOfItems != -1)
						numberOfItems = _rulePart.NumberOfItems.ToString();
					using (var vsForm = new ValueSelector(numberOfItems))
					{
						if (vsForm.ShowDialog() != DialogResult.OK)
						{
							return;
						}
						int numberOfItemsInt;
						// Input that does not parse as an int, such as "abc" or an empty entry,
						// stores -1, which the labels then show as "Number".
						if (!int.TryParse(vsForm.SelectedValue, out numberOfItemsInt))
							numberOfItemsInt = -1;
						_rulePart.NumberOfItems = numberOfItemsInt;
						_rulePart.EndEdit();
					}
				}
				else if (e.Link.LinkData.ToString() == "SubFolders")
				{
					var choices = new List<string>
					{
						"Including items under sub-containers (recursively)",
						"Not including items under sub-containers"
					};
					// The preselected index follows the current flag, and index 0 maps back to
					// true, so the order of the two choices must stay as listed.
					using (var ts = new ChoiceSelector(choices, _rulePart.SubFolders ? 0 : 1))
					{
						if (ts.ShowDialog() != DialogResult.OK)
						{
							return;
						}
						var intChoice = ts.ChoiceSelectedNumber;
						_rulePart.SubFolders = intChoice == 0;
						_rulePart.EndEdit();
					}
				}
				else if (e.Link.LinkData.ToString() == "CountSubContainers")
				{
					var choices = new List<string>
					{
						"count sub-containers as items",
						"do not count sub-containers as items"
					};
					using (var ts = new ChoiceSelector(choices, _rulePart.CountSubContainersAsChildren ? 0 : 1))
					{
						if (ts.ShowDialog() != DialogResult.OK)
						{
							return;
						}
						var intChoice = ts.ChoiceSelectedNumber;
						// Same mapping as for SubFolders: choice 0 sets the flag and choice 1
						// clears it.
						_rulePart.CountSubContainersAsChildren = intChoice == 0;
						_rulePart.EndEdit();
					}
				}
			}
			finally
			{
				_rulePart.CancelEdit();
			}
		}
	}
}
