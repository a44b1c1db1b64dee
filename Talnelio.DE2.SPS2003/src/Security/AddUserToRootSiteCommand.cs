/*
 * Represents adding a user to a root site as a commit command: the constructor stores the user as
 * the command's entity, execution does nothing beyond reporting success, and the parameters
 * describe the store type, store location and item URL.
 */
using System.Collections;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;
using Talnelio.Common.Security;

namespace Talnelio.DE2.SPS2003.Security
{
	public class AddUserToRootSiteCommand : CommitItemSecurityEntityCommand
	{
		#region Constructors

		public AddUserToRootSiteCommand()
		{ }

		public AddUserToRootSiteCommand(ISPS2003RootSite item, User newUser)
			: base((InfoItem) item)
		{
			_entity = newUser;
		}

		#endregion

		#region Overridden Methods

		public override string Description
		{
			get
			{
				return "Add user to site";
			}
		}

		public override CommitCommandType CommandType
		{
			get
			{
				return CommitCommandType.AddUserToSite;
			}
		}

		protected override bool ConcreteEnabled
		{
			get
			{
				return true;
			}
		}

		protected override bool ConcreteExecute()
		{
			return true;
		}

		public override ArrayList GetParameters()
		{
			ArrayList parameters = new ArrayList();
			// With no item, as after the parameterless constructor, the parameter list is returned
			// empty.
			if (_infoItem != null)
			{
				parameters.Add(FirstItem.InfoStore.GetType().ToString());
				parameters.Add(FirstItem.InfoStore.Location.ToString());
				parameters.Add(_infoItem.Url);
			}
			return parameters;
		}

		public SPS2003Site Site
		{
			get
			{
				// The cast throws InvalidCastException when FirstItem is not an SPS2003Site.
				return (SPS2003Site) FirstItem;
			}
		}
		#endregion
	}
}
