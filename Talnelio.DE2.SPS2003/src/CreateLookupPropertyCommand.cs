/*
 * Carries a target list and the lookup properties to create on it as a commit command whose
 * execution does no work and returns true. GetProperties and SetProperties store and rebuild the
 * command as database ids, and GetParameters gives a readable description of it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.DataAccess;

namespace Talnelio.DE2.SPS2003
{
    public class CreateLookupPropertyCommand : CommitItemCommand
    {
        private SPS2003BaseList _list;
        private readonly List<InfoItemProperty> _infoItemProperties;

        public CreateLookupPropertyCommand()
        {
            // Starts as an empty list so that SetProperties can append the properties it restores.
            _infoItemProperties = new List<InfoItemProperty>(0);
        }

        public CreateLookupPropertyCommand(SPS2003BaseList targetList, List<InfoItemProperty> infoItemProperties)
            : base(targetList)
        {
            _commitInfoItem = targetList;
            // The caller's list is kept by reference rather than copied.
            _infoItemProperties = infoItemProperties;
            _list = targetList;
        }

        public override bool CanExecuteAsync
        {
            get { return false; }
        }

        public override CommitCommandType CommandType
        {
            get { return CommitCommandType.CreateLookupProperty; }
        }

        public override string Description
        {
            get { return "Creating Lookup property"; }
        }

        public List<InfoItemProperty> InfoItemProperties
        {
            get { return _infoItemProperties; }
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
            // The layout is: [0] the list's database id, [1] the list's type name, and from [2] on
            // one id per property. For example, list 7 with properties 11 and 12 gives [7, type,
            // 11, 12].
            ArrayList properties = new ArrayList(2 + _infoItemProperties.Count);
            properties.Add(_commitInfoItem.Id);
            properties.Add(_commitInfoItem.GetType().ToString());

            foreach (InfoItemProperty infoItemProperty in _infoItemProperties)
                properties.Add(infoItemProperty.Id);

            return properties;
        }

        public override void SetProperties(ArrayList properties, IItemContainer container)
        {
            var listId = Int32.Parse(properties[0].ToString());
            // The type is resolved from this command's assembly, so the list type has to be
            // defined there.
            Type listType = GetType().Assembly.GetType(properties[1].ToString());
            _list = (SPS2003BaseList)container.GetInfoItemByDbId(listId, listType);
            Item = _list;
            _commitInfoItem = _list;

            // Every entry from index 2 on is loaded as an SPS2003InfoItemProperty and appended to
            // the existing list.
            for (int i = 2; i < properties.Count; i++)
            {
                var id = Int32.Parse(properties[i].ToString());
                InfoItemProperty prop = (InfoItemProperty)container.GetInfoItemByDbId(id, typeof(MetaData.SPS2003InfoItemProperty));
                _infoItemProperties.Add(prop);
            }
        }

        public override ArrayList GetParameters()
        {
            var parameters = new ArrayList();
            // Store type, location and web URL are added only when _infoItem is set; each property
            // is then listed as SetName\PropertyName.
            if(_infoItem != null)
            {
                parameters.Add(this.FirstItem.InfoStore.GetType().ToString());
                parameters.Add(this.FirstItem.InfoStore.Location.ToString());
                parameters.Add(_infoItem.Url); //Web Url
            }
            foreach (InfoItemProperty property in _infoItemProperties)
                parameters.Add(property.InfoItemPropertySet.Name + "\\" + property.Name);
            return parameters;
        }

        public Guid ParentListId
        {
            // This requires the commit item to be an SPS2003BaseList; the as-cast yields null for
            // any other type, and reading Guid on it then throws.
            get { return (this._commitInfoItem as SPS2003BaseList).Guid; }
        }
    }

}
