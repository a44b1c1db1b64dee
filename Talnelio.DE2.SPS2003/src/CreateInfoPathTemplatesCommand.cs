/*
 * Records a commit step that asks for InfoPath form templates to be created for a forms library.
 * ConcreteExecute does no local work and returns true; the commit pipeline learns what to do from
 * CommandType and GetParameters. The checked constructor accepts only a list whose info store type
 * passes the 2007-or-later check and whose base type and server template both mark it as a forms
 * library. GetProperties and SetProperties are a round trip: the list's Id and full type name are
 * written out, then used to reload the list from an item container. The parameterless constructor
 * leaves every field unset until SetProperties runs.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Talnelio.DE2.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;

namespace Talnelio.DE2.SPS2003
{
	public class CreateInfoPathTemplatesCommand : CommitItemCommand
	{

		#region Fields

		private SPS2003BaseList _list;

		#endregion

		#region Constructors
		public CreateInfoPathTemplatesCommand()
		{
		}

		public CreateInfoPathTemplatesCommand(SPS2003BaseList list)
			: base(list)
		{
			if (list == null)
				throw new ArgumentNullException("list");
			if (!InfoStoreUtility.IsInfoStoreTypeSps2007Plus(list.InfoStore.InfoStoreType))
				throw new ArgumentException(string.Format("InfoStore is not for {0}",
				                                          list.InfoStore.InfoStoreType), "list");
			// Both conditions must hold: a document library whose server template is not the XML
			// form template is rejected as well.
			if (list.BaseType != (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary || list.ServerTemplate != (int)Talnelio.Common.SPS2003Handler.SPListTemplateType.XMLForm)
				throw new ArgumentException("List is not a Forms Library", "list");

			_list = list;
			// _infoItem is not assigned here, only after SetProperties, and GetParameters returns
			// an empty list while it is null.
			_commitInfoItem = list;
		}
		#endregion

		#region Public Members

		#region Overriden Methods

		public override bool CanExecuteAsync
		{
			get { return true; }
		}

		public override string Description
		{
			get { return "Create InfoPath Form Templates for list"; }
		}

		public override CommitCommandType CommandType
		{
			get { return CommitCommandType.CreateInfoPathFormTemplates; }
		}
		

		public SPS2003BaseList List
		{
			get { return _list; }
		}

		protected override bool ConcreteExecute()
		{
			return true;
		}

		public override ArrayList GetProperties()
		{
			return new ArrayList(new object[]
                                 {
                                 	_list.Id,
                                 	_list.GetType().FullName
                                 });
		}

		public override void SetProperties(ArrayList properties, Talnelio.DE2.DataAccess.IItemContainer db)
		{
			// Index 0 is the Id written by GetProperties; text that is not an integer makes
			// int.Parse throw FormatException.
			int dbid = int.Parse(properties[0].ToString());
			string listTypeName = properties[1].ToString();
			// The type is looked up only in this command's assembly, so a list type from any other
			// assembly resolves to null and triggers the exception below.
			Type listType = GetType().Assembly.GetType(listTypeName);
			if (listType == null)
				throw new NullReferenceException("listType");
			_list = (SPS2003BaseList) db.GetInfoItemByDbId(dbid, listType);
			_commitInfoItem = _list;

			_infoItem = _list;
		}

		public override ArrayList GetParameters()
		{
			ArrayList parameters = new ArrayList();
			if (_infoItem != null)
			{
				// Three entries in fixed order: store type name, store location, item URL.
				parameters.Add(FirstItem.InfoStore.GetType().ToString());
				parameters.Add(FirstItem.InfoStore.Location.ToString());
				parameters.Add(_infoItem.Url);
			}
			return parameters;
		}



		#endregion

		#endregion

	}
}
