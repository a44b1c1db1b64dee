namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
	using System.Collections.Generic;
	using System.Text;
	using System.Windows.Forms;
	using Common.RuleEngine.Gui;
	using Actions;
	using DE2.SPS2003.DeploymentRuleEngine;

	/// <summary>
	/// Editor of an ExecuteRules action: shows the titles of the rules it runs; the link opens a
	/// RulesSelector over the other rules of the same rule set.
	/// </summary>
	public class ExecuteRulesEditor : IRuleEditor
	{
		private readonly ExecuteRules _rulePart;

		public ExecuteRulesEditor(ExecuteRules rulePart)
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
			return this.CreateLabel(isFirst ? "then execute rules " : "  and execute rules ");
		}

		public string GetText(bool isFirst)
		{
			return (isFirst ? "then execute rules " : "  and execute rules ") + this.RulesText;
		}

		public LinkLabel GetGeneralLabel()
		{
			return this.CreateLabel("Execute rules ");
		}

		public string GetGeneralText()
		{
			return "Execute rules " + this.RulesText;
		}

		/// <summary>
		/// The rule titles in quotes, separated by commas, or "Rules" while none is chosen.
		/// </summary>
		private string RulesText
		{
			get
			{
				List<string> titles = new List<string>();
				foreach (DeploymentRule rule in this._rulePart.Rules)
				{
					titles.Add("'" + rule.Title + "'");
				}
				return titles.Count == 0 ? "Rules" : string.Join(", ", titles.ToArray());
			}
		}

		private LinkLabel CreateLabel(string prefix)
		{
			LinkLabel ll = new LinkLabel();
			StringBuilder sb = new StringBuilder(prefix);
			string value = this.RulesText;
			ll.Links.Add(sb.Length, value.Length, "Rules");
			sb.Append(value);
			ll.Text = sb.ToString();
			ll.AutoSize = true;
			return ll;
		}

		private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// The rules to choose from are those of the rule set the action's rule belongs to.
			if (this._rulePart.ParentRule == null || this._rulePart.ParentRule.RulesSet == null)
			{
				return;
			}

			this._rulePart.BeginEdit();

			try
			{
				if (e.Link.LinkData.ToString() == "Rules")
				{
					using (RulesSelector rs = new RulesSelector(this._rulePart.ParentRule.RulesSet, this._rulePart.Rules, this._rulePart.ParentRule))
					{
						if (rs.ShowDialog() != DialogResult.OK)
						{
							return;
						}

						this._rulePart.Rules = rs.SelectedRules;

						this._rulePart.EndEdit();
						return;
					}
				}
			}
			finally
			{
				this._rulePart.CancelEdit();
			}
		}
	}
}
