/*
 * Records a change to a site's properties as a commit step; ConcreteExecute does no local work and
 * returns true. CommandType decides whether the pipeline must create the site or only modify its
 * properties. GetProperties writes the site's Id and type name, and SetProperties reads them back
 * to reload the site from an item container. The command runs synchronously only.
 */
using System;
using System.Collections;
using System.Globalization;
using Talnelio.DE2.Common;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
	public class ModifySitePropertiesCommand : CommitItemCommand
	{
		#region Constructors

		public ModifySitePropertiesCommand()
		{
		}
		public ModifySitePropertiesCommand(SPS2003Site site)
			: base(site)
		{
			// Takes the item the base constructor stored for the site.
			CommitInfoItem = Item;
		}

		#endregion

		#region Public Members
		#region Overriden Methods

		public override bool CanExecuteAsync
		{
			get { return false; }
		}

		public override string Description
		{
			get { return "Modifying Site's properties"; }
		}

		protected override bool ConcreteExecute()
		{
			return true;
		}

		public override ArrayList GetProperties()
		{
			return new ArrayList(2)
                   {
                       Site.Id.ToString(CultureInfo.InvariantCulture),
                       Site.GetType().ToString()
                   };
		}
		public override void SetProperties(ArrayList properties, Talnelio.DE2.DataAccess.IItemContainer container)
		{
			int dbid = int.Parse(properties[0].ToString());
			Type type = GetType().Assembly.GetType(properties[1].ToString());
			SPS2003Site site = (SPS2003Site)container.GetInfoItemByDbId(dbid, type);
			_infoItem = site;
			_commitInfoItem = _infoItem;
		}
		#endregion

		public SPS2003Site Site
		{
			get
			{
				// Because Site throws when Item is not an SPS2003Site, GetProperties also throws
				// on a command whose item is unset or of another kind.
				if (!(Item is SPS2003Site))
					throw new DEUnexpectedException("Item is not a site");
				return (SPS2003Site)Item;
			}
		}


		public override CommitCommandType CommandType
		{
			get
			{
				//if website was not yet committed we have to create it
				SPS2003Site firstCommitBaseList = (SPS2003Site)FirstItem;
				// Unlike the list commands, only store existence is checked: a site missing from
				// the store yields CreateNewItemWithDefaultProperties and an existing one
				// ModifyProperty. FirstItem must be an SPS2003Site or the cast throws.
				if (!(firstCommitBaseList.InfoStore.ItemExists(firstCommitBaseList)))
					return CommitCommandType.CreateNewItemWithDefaultProperties;
				return CommitCommandType.ModifyProperty;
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
		#endregion
	}
}
