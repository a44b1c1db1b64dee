/*
 * Replaces a list's children property set and carries the names of properties to remove with it,
 * so that the change can be committed as a content change. GetProperties writes the list id, set
 * id, list type name and those names, and SetProperties reads the same order back and resolves the
 * items from a container.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.DataAccess;

namespace Talnelio.DE2.SPS2003
{
  public class AssignNewPropertySetCommand : CommitItemCommand
  {
    private readonly List<string> _propertiesToRemoveByName;
    private SPS2003BaseList _list;
    private BusinessLogic.InfoItemPropertySet _propertySet;

    public AssignNewPropertySetCommand()
    {
      // Starts empty so that SetProperties, called on an instance built this way, can append the
      // restored names.
      _propertiesToRemoveByName = new List<string>();
    }

    public AssignNewPropertySetCommand(BusinessLogic.InfoItemPropertySet propertySet, SPS2003BaseList list,
                                       List<string> propertiesToRemove)
      : base(list)
    {
      if (propertySet == null)
      {
        throw new ArgumentNullException("propertySet");
      }

      if (list == null)
      {
        throw new ArgumentNullException("list");
      }

      if (!ReferenceEquals(propertySet.InfoStore, list.InfoStore))
      {
        throw new ArgumentException("propertySet");
      }

      this._propertySet = propertySet;
      this._list = list;
      // The list itself is the item whose contents this command commits.
      this._commitInfoItem = list;
      this._propertiesToRemoveByName = propertiesToRemove;
    }

    public override bool CanExecuteAsync
    {
      get { return true; }
    }

    public override string Description
    {
      get { return "Assign ColumnSet to List"; }
    }

    public override CommitCommandType CommandType
    {
      get { return CommitCommandType.ChangeContents; }
    }

    public SPS2003BaseList List
    {
      get { return this._list; }
    }

    public BusinessLogic.InfoItemPropertySet NewPropertySet
    {
      get { return this._propertySet; }
    }

    public List<string> PropertiesToRemove
    {
      get { return _propertiesToRemoveByName; }
    }

    protected override bool ConcreteExecute()
    {
      // Execution only swaps the set reference; the names to remove are carried in properties and
      // parameters, not applied here.
      this._list.ChildrenPropertySet = this._propertySet;
      return true;
    }

    public override ArrayList GetProperties()
    {
      // Order matters: SetProperties reads index 0 as list id, 1 as set id, 2 as list type short
      // name and each later entry as a name to remove.
      ArrayList props = new ArrayList
      {
        this._list.Id, this._propertySet.Id, this._list.GetType().Name
      };
      foreach (String propertyName in _propertiesToRemoveByName)
      {
        props.Add(propertyName);
      }
      return props;
    }

    public override void SetProperties(ArrayList properties, IItemContainer db)
    {
      int listID = int.Parse(properties[0].ToString());
      int propertySetId = int.Parse(properties[1].ToString());
      string listTypeName = properties[2].ToString();
      // The list type is matched by short name, ignoring case, among this assembly's types. The
      // first match wins and no match throws.
      Type[] types = this.GetType().Assembly.GetTypes();
      Type listType = null;

      foreach (Type t in types)
      {
        if (String.Equals(t.Name, listTypeName, StringComparison.InvariantCultureIgnoreCase))
        {
          listType = t;
          break;
        }
      }
      if (listType == null)
      {
        throw new System.NullReferenceException("listType");
      }

      this._list = (SPS2003BaseList)db.GetInfoItemByDbId(listID, listType);
      this._propertySet =
        (BusinessLogic.InfoItemPropertySet)db.GetInfoItemByDbId(propertySetId, typeof (BusinessLogic.InfoItemPropertySet));

      // Both the committed item and the command's own item become the restored list.
      this._commitInfoItem = this._list;
      this._infoItem = this._list;

      // For example, properties [12, 7, SPS2003List, Title, Owner] restore two names to remove.
      for (int i = 3; i < properties.Count; i++)
      {
        _propertiesToRemoveByName.Add(properties[i].ToString());
      }
    }

    /// <summary>
    /// Store type, location and URL are added when an item is set, then the set name, then each
    /// name to remove.
    /// </summary>
    public override ArrayList GetParameters()
    {
      ArrayList parameters = new ArrayList();
      if (_infoItem != null)
      {
        parameters.Add(FirstItem.InfoStore.GetType().ToString());
        parameters.Add(FirstItem.InfoStore.Location.ToString());
        parameters.Add(this._infoItem.Url);
      }

      if (_propertySet != null)
      {
        parameters.Add(_propertySet.Name);
      }

      if (_propertiesToRemoveByName != null)
      {
        foreach (string name in _propertiesToRemoveByName)
        {
          parameters.Add(name);
        }
      }
      return parameters;
    }
  }
}
