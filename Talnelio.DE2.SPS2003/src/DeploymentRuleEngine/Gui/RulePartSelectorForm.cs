/*
 * Lists the conditions or actions that can still be added to a given rule, as checkable items, and
 * returns the checked ones. The constructor sets the captions from the part type and then calls
 * LoadParts. LoadParts reads RuleEngine.xml from the executable's folder and resolves each
 * matching entry's TypeName by reflection. It filters the types through IsValidInRule, which
 * applies the instance limits and the store-type attributes, and lists each type's static Default
 * value. SelectedParts returns those same Default objects for the checked rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Reflection;
using Talnelio.Common;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;


namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine.Gui
{
	public class RulePartSelectorForm : Form
	{
		private readonly DeploymentRule _rule;
		private readonly RulePartType _partType;
		private IContainer components;
		private RulePartsListView rulePartsListViewParts;
		private ColumnHeader columnHeaderParts;
		private Button buttonOK;
		private Button buttonCancel;

		public RulePartSelectorForm(RulePartType partType, DeploymentRule rule)
		{
			InitializeComponent();
            _rule = rule;
			_partType = partType;
			// Only Condition and Action are handled; any other value keeps the designer's
			// captions.
			switch (_partType)
			{
				case RulePartType.Condition:
					Text = "Conditions Selector";
					columnHeaderParts.Text = "Conditions";
					break;
				case RulePartType.Action:
					Text = "Actions Selector";
					columnHeaderParts.Text = "Actions";
					break;
			}
			LoadParts();
		}
        
        private void LoadParts()
		{
	        string ruleEngineFilename = Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), "RuleEngine.xml");

	        // A missing file leaves the list empty without any message.
	        if (!File.Exists(ruleEngineFilename))
	        {
	            return;
	        }
	        
            XmlDocument docRuleEngine = new XmlDocument();
            docRuleEngine.Load(ruleEngineFilename);
            // Matches RulePart elements at any depth below RuleParts under the RuleEngine root.
            XmlNodeList rulePartsNodes = docRuleEngine.SelectNodes("RuleEngine//RuleParts//RulePart");
            if (rulePartsNodes == null || rulePartsNodes.Count == 0)
            {
                return;
            }
            List<Talnelio.Common.RuleEngine.RulePart> loadedRuleParts = new List<Talnelio.Common.RuleEngine.RulePart>();
            foreach (XmlElement ruleNode in rulePartsNodes.OfType<XmlElement>())
            {
                // The Type attribute must equal the enum name exactly, with case sensitivity.
                if (ruleNode.GetAttribute("Type") != _partType.ToString()) continue;
                
                string partType = ruleNode.GetAttribute("TypeName");
                if (string.IsNullOrEmpty(partType)) continue;
                // Names that Type.GetType cannot resolve give null and are skipped.
                Type type = Type.GetType(partType);
                if (type == null) continue;
                if (!IsValidInRule(type)) continue;

                // Only a public static Default property is used; a type without one is left out.
                PropertyInfo defaultPropertyInfo = type.GetProperty("Default", BindingFlags.Public | BindingFlags.Static | BindingFlags.GetProperty);
                if (defaultPropertyInfo == null) continue;

                object value = defaultPropertyInfo.GetValue(null, null);
                if (value == null) continue;

                Talnelio.Common.RuleEngine.RulePart rp = value as Talnelio.Common.RuleEngine.RulePart;
                if (rp == null) continue;

                loadedRuleParts.Add(rp);
            }
            // Sorted with RulePart's default comparison before the list items are built.
            loadedRuleParts.Sort();
            rulePartsListViewParts.Items.AddRange(loadedRuleParts.Select(rulePart => new RulePartListViewItem(rulePart)).Cast<ListViewItem>().ToArray());
        }

        private bool IsValidInRule(Type partType)
        {
            if (!NumInstancesValid(partType))
            {
                return false;
            }
            // Rules outside a DeploymentRulesSet need only pass the instance limit.
            if (_rule.RulesSet == null || !(_rule.RulesSet is DeploymentRulesSet))
            {
                return true;
            }

            // A type with no store-type attribute is allowed for every store; a type with one or
            // more is allowed only if one of them names this set's StoreType.
            object[] customAttrInfoStoreTypeUsageAttributes = partType.GetCustomAttributes(typeof(RulePartInfoStoreTypeUsageAttribute), true);
            if (customAttrInfoStoreTypeUsageAttributes.Length > 0)
            {
                InfoStoreType storeType = ((DeploymentRulesSet) _rule.RulesSet).StoreType;
                if (!customAttrInfoStoreTypeUsageAttributes.OfType<RulePartInfoStoreTypeUsageAttribute>()
                        .Any(attr => storeType == attr.InfoStoreType))
                {
                    return false;
                }
            }

            return true;
        }

	    private bool NumInstancesValid(Type partType)
        {
            // -1 means no limit. Only the first RulePartUsageAttribute found is used.
            int maxInstances = -1;
            foreach (object customAttribute in partType.GetCustomAttributes(typeof (RulePartUsageAttribute), true))
            {
                if (!(customAttribute is RulePartUsageAttribute))
                {
                    continue;
                }
                maxInstances = ((RulePartUsageAttribute) customAttribute).MaxInstances;
                break;
            }
            if (maxInstances == -1)
            {
                return true;
            }
            int numPartType;
            if (_partType == RulePartType.Action)
            {
                // Counts parts of exactly this type; subclasses are not counted.
                numPartType = _rule.Actions.Count(part => partType == part.GetType());
            }
            else
            {
                numPartType = _rule.Conditions.Count(part => partType == part.GetType());
            }
            // Example: MaxInstances 1 with one such part already in the rule gives 1 + 1 <= 1,
            // which is false, so the type is hidden.
            return (numPartType + 1) <= maxInstances;
        }

        public IEnumerable<Talnelio.Common.RuleEngine.RulePart> SelectedParts
		{
			get
			{
				// ToList takes a snapshot of the checked items at the time of the call.
				return rulePartsListViewParts.CheckedItems.OfType<RulePartListViewItem>().Select(lvi => lvi.RulePart).ToList();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			rulePartsListViewParts = new RulePartsListView();
			columnHeaderParts = new ColumnHeader();
			buttonOK = new Button();
			buttonCancel = new Button();
			SuspendLayout();
			// 
			// rulePartsListViewParts
			// 
			rulePartsListViewParts.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			rulePartsListViewParts.CheckBoxes = true;
			rulePartsListViewParts.Columns.AddRange(new ColumnHeader[] { columnHeaderParts });
			rulePartsListViewParts.Location = new Point(12, 12);
			rulePartsListViewParts.MultiSelect = false;
			rulePartsListViewParts.Name = "rulePartsListViewParts";
			rulePartsListViewParts.OwnerDraw = true;
			rulePartsListViewParts.Size = new Size(420, 181);
			rulePartsListViewParts.TabIndex = 0;
			rulePartsListViewParts.UseCompatibleStateImageBehavior = false;
			rulePartsListViewParts.View = View.Details;
			rulePartsListViewParts.FullRowSelect = true;
			// 
			// columnHeaderParts
			// 
			columnHeaderParts.Text = "Condition";
			columnHeaderParts.Width = 415;
			// 
			// buttonOK
			// 
			buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonOK.DialogResult = DialogResult.OK;
			buttonOK.Location = new Point(276, 199);
			buttonOK.Name = "buttonOK";
			buttonOK.Size = new Size(75, 23);
			buttonOK.TabIndex = 1;
			buttonOK.Text = "OK";
			buttonOK.UseVisualStyleBackColor = true;
			// 
			// buttonCancel
			// 
			buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.Location = new Point(357, 199);
			buttonCancel.Name = "buttonCancel";
			buttonCancel.Size = new Size(75, 23);
			buttonCancel.TabIndex = 2;
			buttonCancel.Text = "Cancel";
			buttonCancel.UseVisualStyleBackColor = true;
			// 
			// RulePartSelectorForm
			// 
			AcceptButton = buttonOK;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = buttonCancel;
			ClientSize = new Size(444, 234);
			Controls.Add(rulePartsListViewParts);
			Controls.Add(buttonOK);
			Controls.Add(buttonCancel);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "RulePartSelectorForm";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Rule Part Selector";
			ResumeLayout(false);
		}
	}
}
