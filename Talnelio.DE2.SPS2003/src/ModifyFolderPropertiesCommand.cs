/*
 * Records a change to a folder's properties as a commit step; ConcreteExecute does no local work
 * and returns true. The commit pipeline reads CommandType, which is always ModifyFolderProperties,
 * and GetParameters. GetProperties writes the folder's Id and type name, and SetProperties reads
 * them back to reload the folder from an item container. The command runs synchronously only.
 */
using System;
using System.Collections;
using System.Globalization;
using Talnelio.DE2.Common;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
	public class ModifyFolderPropertiesCommand : CommitItemCommand
	{
		#region Constructors
		
		public ModifyFolderPropertiesCommand()
		{
		}
		public ModifyFolderPropertiesCommand(SPS2003Folder folder)
			: base(folder)
		{
			// Takes the item the base constructor stored for the folder.
			CommitInfoItem = Item;
		}
		#endregion

		#region Public Members
		#region Overriden Methods

		public override bool CanExecuteAsync
		{
			get { return false; }
		}

		public string ModifiedProperty { get; set; }

		public override string Description
		{
			get
			{
				// With ModifiedProperty "Title" the description is "Modifying folder's
				// properties(Title)"; a null or empty value adds no parentheses.
				string s = !string.IsNullOrEmpty(ModifiedProperty)? string.Format("({0})", ModifiedProperty): string.Empty;
				return string.Format("Modifying folder's properties{0}", s);
			}
		}

		protected override bool ConcreteExecute()
		{
			return true;
		}

		public override ArrayList GetProperties()
		{
			// The Id is formatted with the invariant culture, so the stored text does not depend
			// on the current culture when SetProperties parses it.
			return new ArrayList(2)
                   {
                       Folder.Id.ToString(CultureInfo.InvariantCulture),
                       Folder.GetType().ToString()
                   };
		}
		public override void SetProperties(ArrayList properties, Talnelio.DE2.DataAccess.IItemContainer container)
		{
			int dbid = int.Parse(properties[0].ToString());
			Type type = GetType().Assembly.GetType(properties[1].ToString());
			SPS2003Folder folder = (SPS2003Folder)container.GetInfoItemByDbId(dbid, type);
			_infoItem = folder;
			_commitInfoItem = _infoItem;
		}
		#endregion

		public SPS2003Folder Folder
		{
			get
			{
				// Because Folder throws when Item is not an SPS2003Folder, GetProperties also
				// throws on a command whose item is unset or of another kind.
				if (!(Item is SPS2003Folder))
					throw new DEUnexpectedException("Item is not a folder");
				return (SPS2003Folder) Item;
			}
		}


		public override CommitCommandType CommandType
		{
			get { return CommitCommandType.ModifyFolderProperties; }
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
