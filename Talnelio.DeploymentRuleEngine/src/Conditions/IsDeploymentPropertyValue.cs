/*
 * Tests whether one deployment option of the item being deployed equals a configured value.
 * ConcreteEvaluate fetches the option through GetItemOptionsValue, which reads the field chosen by
 * _propertyName from the item's composite options. It then compares strings ignoring case and
 * converts other values to the configured value's type. Value and PropertyName are the serialized
 * state the editor changes. BeginEdit snapshots them, CancelEdit restores the snapshot and EndEdit
 * discards it, and both of those raise the modified notification.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;


namespace Talnelio.DeploymentRuleEngine.Conditions
{
	[DataContract(Name = "IsDeploymentPropertyValue", Namespace = "DRE")]
	[RuleEditor(@"Talnelio.DeploymentRuleEngine.Gui.RulesEditors.IsDeploymentPropertyValueEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null")]
	public class IsDeploymentPropertyValue : DeploymentCondition
	{
		/// <summary>
		/// The configured value to match; its runtime type decides how a non-string option value is
		/// converted before comparing.
		/// </summary>
		private object _value;
		private PropertyName _propertyName;

		public IsDeploymentPropertyValue(PropertyName propertyName, object value)
		{
			_propertyName = propertyName;
			_value = value;
		}

		protected override bool ConcreteEvaluate(DE2.SPS2003.DeployItemsOptions options, DE2.BusinessLogic.InfoItem item)
		{
			object val = GetItemOptionsValue(options, item);
			if (val != null)
			{
				// Strings match case-insensitively, so an option "Sales" matches a configured
				// "SALES". Other values are converted to _value's type with the current culture
				// and then compared with Equals: an int option 1033 against a configured string
				// "1033" becomes "1033" and matches.
				if (val is string && _value != null)
				{
					if (string.Compare(val.ToString(), _value.ToString(), true) == 0)
						return true;
				}
				else if (Convert.ChangeType(val, _value.GetType(), CultureInfo.CurrentCulture).Equals(_value))
					return true;

				return false;
			}
			else if (val == _value)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Returns null when the item is not composite, when it has no entry in the options, or
		/// when _propertyName has no case below, which includes Invalid.
		/// </summary>
		private object GetItemOptionsValue(DE2.SPS2003.DeployItemsOptions options, DE2.BusinessLogic.InfoItem item)
		{
			object retVal = null;
			// The item is cast to a composite item to index the options; a non-composite item
			// has no options.
			DE2.BusinessLogic.CompositeInfoItem compositeItem = item as DE2.BusinessLogic.CompositeInfoItem;
			if (compositeItem == null)
				return null;
			DE2.SPS2003.CompositeDeploymentOptions itemOptions = options[compositeItem];

			if (itemOptions == null)
				return null;

			switch (_propertyName)
			{
				case PropertyName.Description:
					retVal = itemOptions.Description;
					break;
				case PropertyName.LanguageId:
					// A missing language yields -1 here and an empty string for LanguageName, so
					// these two never come back null and a rule for -1 or "" matches items without
					// a language.
					if (itemOptions.Language != null)
						retVal = itemOptions.Language.LanguageId;
					else
						retVal = -1;
					break;
				case PropertyName.LanguageName:
					if (itemOptions.Language != null)
						retVal = itemOptions.Language.Name;
					else
						retVal = string.Empty;
					break;
				// Only the two known template types are read; any other ListTemplate, or none,
				// leaves the result null. The server-template case reads Type instead of
				// ServerTemplate for the site-template-list type.
				case PropertyName.ListTemplateName:
					if (itemOptions.ListTemplate is DE2.SPS2003.SPS2003ListTemplate)
						retVal = ((DE2.SPS2003.SPS2003ListTemplate)itemOptions.ListTemplate).DisplayName;
					else if (itemOptions.ListTemplate is DE2.SPS2003.SPS2003SiteTemplateList)
						retVal = ((DE2.SPS2003.SPS2003SiteTemplateList)itemOptions.ListTemplate).DisplayName;
					break;
				case PropertyName.ListTemplateServerTemplate:
					if (itemOptions.ListTemplate is DE2.SPS2003.SPS2003ListTemplate)
						retVal = ((DE2.SPS2003.SPS2003ListTemplate)itemOptions.ListTemplate).ServerTemplate;
					else if (itemOptions.ListTemplate is DE2.SPS2003.SPS2003SiteTemplateList)
						retVal = ((DE2.SPS2003.SPS2003SiteTemplateList)itemOptions.ListTemplate).Type;
					break;
				case PropertyName.ListTemplateBaseType:
					if (itemOptions.ListTemplate is DE2.SPS2003.SPS2003ListTemplate)
						retVal = ((DE2.SPS2003.SPS2003ListTemplate)itemOptions.ListTemplate).BaseType;
					else if (itemOptions.ListTemplate is DE2.SPS2003.SPS2003SiteTemplateList)
						retVal = ((DE2.SPS2003.SPS2003SiteTemplateList)itemOptions.ListTemplate).BaseType;
					break;
				case PropertyName.Url:
					retVal = itemOptions.NewUrl;
					break;
				case PropertyName.OwnerLoginName:
					// A missing owner or site template leaves the result null rather than
					// substituting a default.
					if (itemOptions.Owner != null)
						retVal = itemOptions.Owner.Name;
					break;
				case PropertyName.OwnerDisplayName:
					if (itemOptions.Owner != null)
						retVal = itemOptions.Owner.DisplayName;
					break;
				case PropertyName.SiteTemplateName:
					if (itemOptions.Template != null)
						retVal = itemOptions.Template.Title;
					break;
				case PropertyName.Title:
					retVal = itemOptions.Title;
					break;
				// DeployFiles and DeployHierarchy map to the differently named DeployDocuments and
				// DeployChildren options.
				case PropertyName.DeployFiles:
					retVal = itemOptions.DeployDocuments;
					break;
				case PropertyName.DeployHierarchy:
					retVal = itemOptions.DeployChildren;
					break;
				case PropertyName.FlatDeploy:
					retVal = itemOptions.FlatDeploy;
					break;
				case PropertyName.EnableQuickLaunch:
					retVal = itemOptions.EnableQuickLaunch;
					break;
			}

			return retVal;
		}

		#region Serializable Properties
		[DataMember]
		public object Value
		{
			get { return _value; }
			set
			{
				// Assigning the same reference is ignored; no change notification is raised from
				// either setter.
				if (value == _value)
					return;
				_value = value;
			}
		}

		[DataMember]
		public PropertyName PropertyName
		{
			get { return _propertyName; }
			set
			{
				if (value == _propertyName)
					return;
				_propertyName = value;
			}
		}
		#endregion

		/// <summary>
		/// Starts with Invalid and a null value, so IsComplete reports false until the editor fills
		/// both in.
		/// </summary>
		public static IsDeploymentPropertyValue Default
		{
			get { return new IsDeploymentPropertyValue(PropertyName.Invalid, null); }
		}

		public override double Priority
		{
			// Each condition type returns a fixed value: the parent-value condition returns 400,
			// the workspace checks 200 and the parent-type check 0.
			get { return 500; }
		}

		public override bool IsComplete
		{
			get { return _value != null && _propertyName != PropertyName.Invalid; }
		}

		#region Edit-related definitions
		/// <summary>
		/// Data saved at start of edit to be able to rollback changes if the edit will fail.
		/// </summary>
		private struct Data
		{
			internal object value;
			internal PropertyName propertyName;
		}

		/// <summary>
		/// Holds the snapshot only while _inEdit is true; it is reset to an empty struct when the
		/// edit ends either way.
		/// </summary>
		private Data _data;
		private bool _inEdit;

		/// <summary>
		/// Initiates edit of current condition.
		/// </summary>
		public override void BeginEdit()
		{
			// A second BeginEdit is ignored, so the snapshot taken by the first call survives
			// until EndEdit or CancelEdit.
			if (_inEdit)
				return;
			_data = new Data();
			_data.value = _value;
			_data.propertyName = _propertyName;
			_inEdit = true;
		}

		/// <summary>
		/// Persists changes made to the condition.
		/// </summary>
		public override void EndEdit()
		{
			if (!_inEdit)
				return;
			// Keeps the current values and only drops the snapshot before notifying listeners.
			_data = new Data();
			_inEdit = false;
			RaiseConditionModified();
		}

		/// <summary>
		/// Rolls back changes made to the condition.
		/// </summary>
		public override void CancelEdit()
		{
			if (!_inEdit)
				return;
			// Restores both fields from the snapshot taken by BeginEdit, undoing any setter calls
			// made since.
			_value = _data.value;
			_propertyName = _data.propertyName;
			_data = new Data();
			_inEdit = false;
			RaiseConditionModified();
		}
		#endregion
	}
}
