/*
 * Records creating a group in a root site as a commit command, keeping the list of sites the group
 * came from alongside the group. Execution does nothing beyond reporting success. The site list is
 * carried by the saved properties: GetProperties appends each site's Id after the base entries,
 * and SetProperties rebuilds the list by looking those ids up in the item container.
 */
using System.Collections;
using System.Collections.Generic;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;
using Talnelio.DE2.DataAccess;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.Security;

namespace Talnelio.DE2.SPS2003.Security
{
	public class CreateGroupInRootSiteCommand : CommitItemSecurityEntityCommand
	{
		#region Member variables.

		private List<SPS2003Wss> _originalSites;

		#endregion

		#region Constructors

		public CreateGroupInRootSiteCommand()
		{ }

		public CreateGroupInRootSiteCommand(ISPS2003RootSite item, List<SPS2003Wss> originalSites, SPGroup group)
			: base((InfoItem) item)
		{
			_entity = group;
			_originalSites = originalSites;
		}

		#endregion

		#region Overridden Methods

		public override string Description
		{
			get
			{
				return "Create group in root site";
			}
		}

		public override CommitCommandType CommandType
		{
			get
			{
				return CommitCommandType.CreateGroupInRootSite;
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

		public override ArrayList GetProperties()
		{
			ArrayList properties = base.GetProperties();
			// _originalSites must be set by the constructor, OriginalSites or SetProperties before
			// this runs, since the loop reads it directly.
			foreach (SPS2003Wss site in _originalSites)
			{
				properties.Add(site.Id);
			}
			return properties;
		}

		public override void SetProperties(ArrayList properties, IItemContainer db)
		{
			base.SetProperties(properties, db);
			_originalSites = new List<SPS2003Wss>();
			// Entries before index 6 are left to the base class; from index 6 on, each entry is
			// parsed as a site database id, and int.Parse throws on anything non-numeric.
			for (int i = 6; i < properties.Count; ++i)
			{
				int dbId = int.Parse(properties[i].ToString());
				InfoItem item = (InfoItem)db.GetInfoItemByDbId(dbId, typeof(SPS2003Wss));
				// An id whose lookup returns null is skipped, so the rebuilt list can be shorter
				// than the one that was saved.
				if (item != null)
				{
					_originalSites.Add(item as SPS2003Wss);
				}
			}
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
			return parameters;
		}
		public SPS2003Site Site
		{
			get
			{
				return (SPS2003Site)FirstItem;
			}
		}

		public List<SPS2003Wss> OriginalSites
		{
			get { return _originalSites; }
			set { _originalSites = value; }
		}

		#endregion
	}
}
