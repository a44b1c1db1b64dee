/*
 * Shows a modal dialog in which the user types one value as text, prefilled from an existing
 * value, and checks it when the dialog is closed with OK. Constructors taking a SetDeployOption
 * action, or an IsDeploymentPropertyValue or IsNewParentDeploymentPropertyValue condition,
 * remember that object. The closing handler uses it to require True or False for boolean options,
 * and an optional regular expression adds a pattern check. Any failed check cancels the close so
 * the user can correct the value, and callers read the result from SelectedValue.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using Microsoft.Win32;

using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DeploymentRuleEngine.MessageBoxes;
using Talnelio.DeploymentRuleEngine.Conditions;

namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
	public class ValueSelector : Form
	{
		/// <summary>
		/// At most one of these three is set, by the matching constructor; the closing handler
		/// checks them in the order condition, action, parent condition.
		/// </summary>
		Actions.SetDeployOption selectedActionObject;
		IsNewParentDeploymentPropertyValue selectedConditionObjectParent;
		IsDeploymentPropertyValue selectedConditionObject;
		/// <summary>
		/// Pattern the entered text must match; an empty string means no pattern check.
		/// </summary>
		string _regularExpression;

		public ValueSelector()
			: this(null, null)
		{
		}

		public ValueSelector(object selectedValue): this(selectedValue, null)
		{
		}

		/// <summary>
		/// Chains to the main constructor with the object's current Value, then records the object
		/// for the boolean check.
		/// </summary>
		public ValueSelector(Actions.SetDeployOption selectedObject)
			: this(selectedObject.Value, null)
		{
			this.selectedActionObject = selectedObject;
		}

		public ValueSelector(IsNewParentDeploymentPropertyValue selectedObject)
			: this(selectedObject.Value, null)
		{
			this.selectedConditionObjectParent = selectedObject;
		}

		public ValueSelector(IsDeploymentPropertyValue selectedObject)
			: this(selectedObject.Value, null)
		{
			this.selectedConditionObject = selectedObject;
		}

		/// <summary>
		/// A null selectedValue gives an empty box; an invalid regularExpression makes the
		/// RegularExpression setter throw ArgumentException out of the constructor.
		/// </summary>
		public ValueSelector(object selectedValue, string regularExpression)
		{
			InitializeComponent();

			if (selectedValue != null)
			{
				textBoxValue.Text = selectedValue.ToString();
			}
			else
			{
				textBoxValue.Text = string.Empty;
			}

			RegularExpression = regularExpression;
		}

		/// <summary>
		/// Получает выбранное пользователем значение.
		/// </summary>
		public string SelectedValue
		{
			// Trimmed, so leading and trailing spaces entered by the user are not returned.
			get { return textBoxValue.Text.Trim(); }
		}

		public string RegularExpression
		{
			get
			{
				return _regularExpression;
			}
			set
			{
				// Null and empty are both stored as string.Empty.
				if (string.IsNullOrEmpty(value))
				{
					_regularExpression = string.Empty;
				}
				else
				{
					try
					{
						// The Regex is built only to validate the pattern; on ArgumentException
						// the stored pattern is reset to empty before the exception is rethrown.
						Regex test = new Regex(value);
						_regularExpression = value;
					}
					catch (ArgumentException)
					{
						_regularExpression = string.Empty;
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Runs on every close but validates only when DialogResult is OK, so cancelling closes the
		/// dialog without checks.
		/// </summary>
		private void DeploymentPropertySelector_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
			{
				// The empty check and the pattern test use the raw text, while the boolean check
				// goes through the trimmed SelectedValue.
				if (string.IsNullOrEmpty(textBoxValue.Text))
				{
					MessageBoxManager.Instance.Show(this, "RuleEngine.YouMustEnterA", "value.");
					e.Cancel = true;
				}

				if (this.selectedConditionObject != null)
				{
					// For these names the value must be a boolean; the action list also covers
					// InheritNavigation and OnTopNavigationBar.
					if (selectedConditionObject.PropertyName == DE2.SPS2003.DeploymentRuleEngine.PropertyName.DeployFiles ||
						selectedConditionObject.PropertyName == DE2.SPS2003.DeploymentRuleEngine.PropertyName.DeployHierarchy ||
						selectedConditionObject.PropertyName == DE2.SPS2003.DeploymentRuleEngine.PropertyName.FlatDeploy ||
						selectedConditionObject.PropertyName == DE2.SPS2003.DeploymentRuleEngine.PropertyName.EnableQuickLaunch)
					{
						e.Cancel = ValueIsNotAppropriated();
					}
				}
				else if (this.selectedActionObject != null)
				{
					if (selectedActionObject.DeployOption == DE2.SPS2003.DeploymentRuleEngine.DeployOptionName.DeployFiles ||
						selectedActionObject.DeployOption == DE2.SPS2003.DeploymentRuleEngine.DeployOptionName.DeployHierarchy ||
						selectedActionObject.DeployOption == DE2.SPS2003.DeploymentRuleEngine.DeployOptionName.FlatDeploy ||
						selectedActionObject.DeployOption == DE2.SPS2003.DeploymentRuleEngine.DeployOptionName.EnableQuickLaunch ||
						selectedActionObject.DeployOption == DE2.SPS2003.DeploymentRuleEngine.DeployOptionName.InheritNavigation ||
						selectedActionObject.DeployOption == DE2.SPS2003.DeploymentRuleEngine.DeployOptionName.OnTopNavigationBar)
					{
						e.Cancel = ValueIsNotAppropriated();
					}
				}
				else if(this.selectedConditionObjectParent != null)
				{
					if (selectedConditionObjectParent.PropertyName == DE2.SPS2003.DeploymentRuleEngine.PropertyName.DeployFiles ||
						selectedConditionObjectParent.PropertyName == DE2.SPS2003.DeploymentRuleEngine.PropertyName.DeployHierarchy ||
						selectedConditionObjectParent.PropertyName == DE2.SPS2003.DeploymentRuleEngine.PropertyName.FlatDeploy ||
						selectedConditionObjectParent.PropertyName == DE2.SPS2003.DeploymentRuleEngine.PropertyName.EnableQuickLaunch)
					{
						e.Cancel = ValueIsNotAppropriated();
					}
				}
				    

				if (!string.IsNullOrEmpty(_regularExpression))
				{
					// Regex.IsMatch succeeds on a match anywhere in the text unless the pattern is
					// anchored: with pattern \d+ the text a1 is accepted, but with ^\d+$ it is
					// not.
					if(!Regex.IsMatch(textBoxValue.Text, _regularExpression))
					{
						errorProvider1.SetError(textBoxValue, "Value is invalid");
						e.Cancel = true;
						return;
					}
					else
					{
						// Clears an earlier error icon once the text matches.
						errorProvider1.SetError(textBoxValue, null);
					}
				}
			}
		}
		/// <summary>
		/// Shows a message and returns true when the trimmed value is neither True nor False,
		/// ignoring case; "true" and " FALSE " both pass.
		/// </summary>
		private bool ValueIsNotAppropriated()
		{
			if (string.Compare(this.SelectedValue, "True", true) != 0 && string.Compare(this.SelectedValue, "False", true) != 0)
			{
				MessageBoxManager.Instance.Show(this, "RuleEngine.ValueMustBeBooleanType");


				return true;
			}
			return false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// buttonOK and buttonCancel carry DialogResult values and serve as AcceptButton and
		/// CancelButton, so Enter and Escape close with OK or Cancel; the FormClosing handler is
		/// attached near the end.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.labelValue = new System.Windows.Forms.Label();
			this.textBoxValue = new System.Windows.Forms.TextBox();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(197, 46);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(116, 46);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			// 
			// labelValue
			// 
			this.labelValue.AutoSize = true;
			this.labelValue.Location = new System.Drawing.Point(12, 15);
			this.labelValue.Name = "labelValue";
			this.labelValue.Size = new System.Drawing.Size(37, 13);
			this.labelValue.TabIndex = 0;
			this.labelValue.Text = "Value:";
			// 
			// textBoxValue
			// 
			this.errorProvider1.SetIconAlignment(this.textBoxValue, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
			this.errorProvider1.SetIconPadding(this.textBoxValue, 2);
			this.textBoxValue.Location = new System.Drawing.Point(65, 12);
			this.textBoxValue.Name = "textBoxValue";
			this.textBoxValue.Size = new System.Drawing.Size(207, 20);
			this.textBoxValue.TabIndex = 1;
			// 
			// errorProvider1
			// 
			this.errorProvider1.ContainerControl = this;
			// 
			// ValueSelector
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(284, 81);
			this.Controls.Add(this.textBoxValue);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.labelValue);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ValueSelector";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Value Editor";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DeploymentPropertySelector_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private System.ComponentModel.IContainer components;
		private Button buttonCancel;
		private Button buttonOK;
		private Label labelValue;
		private TextBox textBoxValue;
		private ErrorProvider errorProvider1;
	}
}
