/*
 * Sets the owner recorded in an item's deployment options to an Active Directory user found by
 * name among the target info store's users. The configured username may contain macros, which are
 * resolved against the item before the search. The edit methods snapshot and restore the username.
 */
using System;
using System.Runtime.Serialization;

using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DeploymentRuleEngine.Actions {
	[DataContract(Name = "SetSiteOwner", Namespace = "DRE")]
	[RuleEditor("Talnelio.DeploymentRuleEngine.Gui.RulesEditors.SetSiteOwnerEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null", "")]
	[RulePartUsage(MaxInstances = 1)]
	public class SetSiteOwner : DeploymentAction {

		public SetSiteOwner(string username) {
			_username = username;
		}

		protected override void ConcreteExecute(DeployItemsOptions options, InfoItem item) {
			CompositeDeploymentOptions compOptions = options[item as CompositeInfoItem];
			if (compOptions == null) {
				compOptions = new CompositeDeploymentOptions(options, item as CompositeInfoItem);
				options[item as CompositeInfoItem] = compOptions;
			}

			string adUsername = _username;
			// Macros are resolved only for non-empty names. A null or empty name goes into the
			// comparison as it is.
			if (!String.IsNullOrEmpty(adUsername)) {
				adUsername = MacrosResolver.ResolveMacros(adUsername, item);
			}
			
			// Look in the user account mappings
			// See if we can find the new user
			foreach (User user in options.Target.InfoStore.InfoStoreSecurity.Users) {
				// Names are compared ignoring case under the current culture, and the first match
				// ends the search.
				if (String.Compare(user.Name, adUsername, true, System.Globalization.CultureInfo.CurrentCulture) == 0) {
					if (user is ADUser) {
						compOptions.Owner = user as ADUser;
						break;
					} else if (user is SPUser && ((SPUser)user).AdEntity is ADUser) {
						compOptions.Owner = ((SPUser)user).AdEntity as ADUser;
						break;
					} else {
						break;
					}
				}
			}
		}

		#region Check
		public override bool IsComplete{
			get {
				// An empty string counts as complete. Only null, which Default gives, does not.
				return (_username != null);
			}
		}
		#endregion

		#region Parameters
		private string _username;
		[DataMember]
		public string Username {
			get { return _username; }
			set {
				if (value == _username) return;
				_username = value;
			}
		}
		#endregion

		#region Static Properties
		public static SetSiteOwner Default {
			get {
				return new SetSiteOwner(null);
			}
		}
		#endregion

		#region IRulePart Members
		public override double Priority { get { return 1000; } }
		#endregion



		#region Action Edit and Cancel handling

		private Data _data;
		private bool _inEdit;

		public override void BeginEdit() {
			if (!_inEdit) {
				_data = new Data();
				_data.username = _username;
				_inEdit = true;
			}
		}

		public override void EndEdit() {
			if (_inEdit) {
				_data = new Data();
				_inEdit = false;
				RaiseActionModified();
			}
		}

		public override void CancelEdit() {
			if (_inEdit) {
				_username = _data.username;
				_data = new Data();
				_inEdit = false;
				RaiseActionModified();
			}
		}

		private struct Data {
			internal string username;
		}

		#endregion

	}
}
