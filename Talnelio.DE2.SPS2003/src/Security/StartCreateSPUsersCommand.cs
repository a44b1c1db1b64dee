/*
 * Opens the user creation dialog for the command's item and, on OK, runs a CreateSPUserCommand
 * with the site groups and new users chosen there. A cancelled dialog still reports success. The
 * user type and ForAcl flag don't affect execution and only appear in GetParameters.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Talnelio.Common.Commands;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003.Security
{
	public class StartCreateSPUsersCommand : InfoItemCommand
	{
		#region Member variables.

		private readonly Type _userType;
		private bool _forAcl = false;

		#endregion

		#region Constructors

		public StartCreateSPUsersCommand()
		{}

		public StartCreateSPUsersCommand(InfoItem item, Type groupType)
			: this(item, groupType, false)
		{}

		public StartCreateSPUsersCommand(InfoItem item, Type userType, bool forAcl)
			: base(item)
		{
			_forAcl = forAcl;
			_userType = userType;
		}

		#endregion

		#region Overridden Methods

		protected override bool ConcreteEnabled
		{
			get
			{
				return true;
			}
		}

		protected override bool ConcreteExecute()
		{
			//init dialog and show.
			using (CreateEditSPUserForm dlg = new CreateEditSPUserForm(this.FirstItem))
			{
				// The return value is true on cancel as well, so callers cannot tell cancel from
				// success by it.
				if (dlg.ShowDialog() != DialogResult.OK)
				{
					return true;
				}
				//if user created we need to create group automatically
				(new CreateSPUserCommand(
					this.FirstItem,
					dlg.SiteGroups,
					dlg.NewUsersToDetails)).Execute();
			}
			return true;
		}

		public override ArrayList GetParameters()
		{
			ArrayList parameters = new ArrayList();
			if (_infoItem != null)
			{
				parameters.Add(FirstItem.InfoStore.GetType().ToString());
				parameters.Add(FirstItem.InfoStore.Location.ToString());
				parameters.Add(_infoItem.Url);
			}
			// ForAcl is always added, even with no item, and the type only when set, so the list
			// holds between one and five entries.
			parameters.Add(_forAcl);
			if (_userType != null)
			{
				parameters.Add(_userType.ToString());
			}
			return parameters;
		}

		public override string Description
		{
			get
			{
				return "Creating new user";
			}
		}

		public bool ForAcl
		{
			get
			{
				return _forAcl;
			}
			set
			{
				_forAcl = value;
			}
		}
		#endregion
	}
}
