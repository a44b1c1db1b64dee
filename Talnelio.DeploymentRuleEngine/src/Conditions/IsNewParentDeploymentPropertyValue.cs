/*
 * Tests an option of the place the item will be deployed under against a configured value. When
 * the item's parent is itself being deployed with options, ConcreteEvaluate reads the option from
 * the parent's composite options through GetParentOptionsValue. Otherwise it reads the
 * corresponding property of the existing deployment target through GetTargetValue. The comparison,
 * serialized properties and BeginEdit/EndEdit/CancelEdit snapshot protocol work the same as in the
 * item-level property condition.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.DE2.SPS2003;


namespace Talnelio.DeploymentRuleEngine.Conditions
{
	[DataContract(Name = "ParentPropertyValue", Namespace = "DRE")]
	[RuleEditor(@"Talnelio.DeploymentRuleEngine.Gui.RulesEditors.IsNewParentDeploymentPropertyValueEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null")]
	public class IsNewParentDeploymentPropertyValue : DeploymentCondition
	{
		private object _value;
		private PropertyName _propertyName;

		public IsNewParentDeploymentPropertyValue(PropertyName propertyName, object value)
		{
			_propertyName = propertyName;
			_value = value;
		}

		protected override bool ConcreteEvaluate(DE2.SPS2003.DeployItemsOptions options, DE2.BusinessLogic.InfoItem item)
		{
			object val;

			// Falls back to the existing target when the item has no parent or its parent has no
			// options entry, for example a top-level item dropped directly onto the target.
			if (item.Parent == null || options[item.Parent] == null)
				val = GetTargetValue(options);
			else
				val = GetParentOptionsValue(options, item);

			if (val != null)
			{
				// Same comparison as the item-level condition: case-insensitive for strings,
				// otherwise conversion to _value's type followed by Equals.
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
		/// Called only after ConcreteEvaluate has found options for the parent. Unlike the
		/// item-level reader, a missing language leaves null instead of -1 or an empty string, and
		/// EnableQuickLaunch has no case, so it returns null.
		/// </summary>
		private object GetParentOptionsValue(DE2.SPS2003.DeployItemsOptions options, DE2.BusinessLogic.InfoItem item)
		{
			object retVal = null;
			DE2.SPS2003.CompositeDeploymentOptions itemOptions = options[item.Parent];

			if (itemOptions == null)
				return null;

			switch (_propertyName)
			{
				case PropertyName.Description:
					retVal = itemOptions.Description;
					break;
				case PropertyName.LanguageName:
					if (itemOptions.Language != null)
						retVal = itemOptions.Language.Name;
					break;
				case PropertyName.LanguageId:
					if (itemOptions.Language != null)
						retVal = itemOptions.Language.LanguageId;
					break;
				case PropertyName.ListTemplateName:
					// Only the two known template types are read; the server-template case uses
					// Type for the site-template-list type.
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
				case PropertyName.DeployFiles:
					retVal = itemOptions.DeployDocuments;
					break;
				case PropertyName.DeployHierarchy:
					retVal = itemOptions.DeployChildren;
					break;
				case PropertyName.FlatDeploy:
					retVal = itemOptions.FlatDeploy;
					break;
			}

			return retVal;
		}

		/// <summary>
		/// Reads from options.Target, the object already present at the destination. Properties
		/// that only make sense for certain target types return null, or fixed defaults for
		/// language, when the target is another type.
		/// </summary>
		private object GetTargetValue(DE2.SPS2003.DeployItemsOptions options)
		{
			object retVal = null;

			switch (_propertyName)
			{
				case PropertyName.Description:
					retVal = options.Target.Description;
					break;
				case PropertyName.LanguageName:
					// Only site-typed targets carry a language; other targets give an empty name
					// or -1, matching the item-level defaults.
					if (options.Target is DE2.SPS2003.SPS2003Site)
						retVal = ((DE2.SPS2003.SPS2003Site)options.Target).Language.Name;
					else
						retVal = string.Empty;
					break;
				case PropertyName.LanguageId:
					if (options.Target is DE2.SPS2003.SPS2003Site)
						retVal = ((DE2.SPS2003.SPS2003Site)options.Target).Language.LanguageId;
					else
						retVal = -1;
					break;
				case PropertyName.ListTemplateName:
					// The display name is not stored on the list, so it is found by matching the
					// parent list's ServerTemplate against the templates its site supports; if
					// none matches, the result stays null.
					if (options.Target is DE2.SPS2003.SPS2003Folder)
					{
						DE2.SPS2003.SPS2003BaseList parentList = ((DE2.SPS2003.SPS2003Folder)options.Target).GetParentList();
						DE2.SPS2003.SPS2003Site site = parentList.Parent as DE2.SPS2003.SPS2003Site;

						// A parent list whose parent is not a site cannot supply templates, so
						// this throws instead of returning null.
						if (site == null)
							throw new NullReferenceException("Target has no parent site.");
						foreach (DE2.SPS2003.SPS2003ListTemplate t in site.SupportedListTemplates)
						{
							if (t.ServerTemplate == parentList.ServerTemplate)
							{
								retVal = t.DisplayName;
								break;
							}
						}
					}
					break;
				case PropertyName.ListTemplateServerTemplate:
					if (options.Target is DE2.SPS2003.SPS2003Folder)
						retVal = ((DE2.SPS2003.SPS2003Folder)options.Target).GetParentList().ServerTemplate;
					break;
				case PropertyName.ListTemplateBaseType:
					if (options.Target is DE2.SPS2003.SPS2003Folder)
						retVal = ((DE2.SPS2003.SPS2003Folder)options.Target).GetParentList().BaseType;
					break;
				case PropertyName.Url:
					retVal = options.Target.Url;
					break;
				case PropertyName.OwnerLoginName:
					// Owner and site template come from the nearest site: the loop follows Parent
					// links from the target, including the target itself, until it reaches a
					// site-typed item. A virtual-server target is skipped and yields null.
					if (!(options.Target is DE2.SPS2003.SPS2003VirtualServer))
					{
						DE2.BusinessLogic.InfoItem item = options.Target;
						while (!(item is DE2.SPS2003.SPS2003Site)) item = item.Parent;

						retVal = ((DE2.SPS2003.SPS2003Site)item).Owner.LoginName;
					}
					break;
				case PropertyName.OwnerDisplayName:
					if (!(options.Target is DE2.SPS2003.SPS2003VirtualServer))
					{
						DE2.BusinessLogic.InfoItem item = options.Target;
						while (!(item is DE2.SPS2003.SPS2003Site)) item = item.Parent;

						retVal = ((DE2.SPS2003.SPS2003Site)item).Owner.DisplayName;
					}
					break;
				case PropertyName.SiteTemplateName:
					if (!(options.Target is DE2.SPS2003.SPS2003VirtualServer))
					{
						DE2.BusinessLogic.InfoItem item = options.Target;
						while (!(item is DE2.SPS2003.SPS2003Site)) item = item.Parent;

						retVal = ((DE2.SPS2003.SPS2003Site)item).Template.Title;
					}
					break;
				case PropertyName.Title:
					// Title maps to the target's DisplayName rather than to a title property.
					retVal = options.Target.DisplayName;
					break;
				// The deploy flags have no equivalent on an existing target and stay null, so a
				// complete condition on these never matches when the target is used.
				case PropertyName.DeployFiles:
					break;
				case PropertyName.DeployHierarchy:
					break;
				case PropertyName.FlatDeploy:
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

		public static IsNewParentDeploymentPropertyValue Default
		{
			get { return new IsNewParentDeploymentPropertyValue(PropertyName.Invalid, null); }
		}

		public override double Priority
		{
			// Fixed priority for this condition type, between the item-level value check (500) and
			// the workspace checks (200).
			get { return 400; }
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

		private Data _data;
		private bool _inEdit;

		/// <summary>
		/// Initiates edit of current condition.
		/// </summary>
		public override void BeginEdit()
		{
			// Nested BeginEdit calls keep the first snapshot.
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
			// Rollback restores both fields from the snapshot and raises the modified
			// notification, as EndEdit does.
			_value = _data.value;
			_propertyName = _data.propertyName;
			_data = new Data();
			_inEdit = false;
			RaiseConditionModified();
		}
		#endregion
	}
}
