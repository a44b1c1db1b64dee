/*
 * Assigns a property set to a list's children and widens the set first when the info store reports
 * properties that must be recreated from the parent or made deletable again. A widened copy is
 * registered as a new set in the store, and each property mapper that targeted the old set is
 * rebuilt against it before the copy replaces _propertySet. The real assignment is delegated to
 * AssignNewPropertySetCommand on the list's parent list. The optional mapping decides which
 * property names are passed along for removal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.Commands;

namespace Talnelio.DE2.SPS2003 {
  public class AssignColumnSetToListCommand : BusinessLogic.InfoItemCommand {
    private readonly SPS2003BaseList _list;
    private readonly PropertyMapping _mapping;
    private BusinessLogic.InfoItemPropertySet _propertySet;

    public AssignColumnSetToListCommand() { }

    public AssignColumnSetToListCommand(BusinessLogic.InfoItemPropertySet propertySet, SPS2003BaseList list)
      : this(propertySet, list, null) { }

    public AssignColumnSetToListCommand(BusinessLogic.InfoItemPropertySet propertySet,
                                        SPS2003BaseList list, PropertyMapping mapping)
      : base(list) {
      if (propertySet == null) {
        throw new ArgumentNullException("propertySet");
      }

      if (list == null) {
        throw new ArgumentNullException("list");
      }


      // The set and the list must belong to the same info store instance, not just to stores with
      // equal contents.
      if (!ReferenceEquals(propertySet.InfoStore, list.InfoStore)) {
        throw new ArgumentException("propertySet");
      }

      this._propertySet = propertySet;
      this._list = list;
      this._mapping = mapping;
    }

    public override bool CanExecuteAsync {
      get { return true; }
    }

    public override string Description {
      get { return "Assign property set to List"; }
    }

    public BusinessLogic.InfoItemPropertySet NewPropertySet {
      get { return this._propertySet; }
    }

    public SPS2003BaseList List {
      get { return this._list; }
    }

    public PropertyMapping Mapper {
      get { return this._mapping; }
    }

    protected override bool ConcreteExecute() {
      // Widening is skipped when the list already uses this exact set instance, but the assignment
      // below still runs.
      if (!ReferenceEquals(this._propertySet, _list.ChildrenPropertySet)) {
        try {
          SPS2003InfoStore infoStore = _list.InfoStore;
          List<InfoItemProperty> parentPropertiesToCreate;
          List<InfoItemProperty> propertiesToUndelete;

          infoStore.GetUndeletedPropertiesOnAssign(_list.ChildrenPropertySet, _propertySet,
                                                   out parentPropertiesToCreate, out propertiesToUndelete);

          // A new set is built only when either list from the store is non-empty. The original set
          // is left as it is, and all changes go to its duplicate.
          if (parentPropertiesToCreate.Count > 0 || propertiesToUndelete.Count > 0) {
            BusinessLogic.InfoItemPropertySet oldSet = this._propertySet;
            BusinessLogic.InfoItemPropertySet newSet = this._propertySet.DuplicatePropertySet();

            foreach (InfoItemProperty propertyToUndelete in propertiesToUndelete) {
              InfoItemProperty property2 = newSet[propertyToUndelete.Name];
              if (property2 != null) {
                property2.CanBeDeleted = true;
              }
            }

            // A parent property is cloned into the copy only when no property of that name exists
            // there, so names stay unique.
            foreach (InfoItemProperty propertyToUndelete in parentPropertiesToCreate) {
              if (newSet[propertyToUndelete.Name] == null) {
                InfoItemProperty prop = propertyToUndelete.Clone();
                newSet.Add(prop);
              }
            }

            BusinessLogic.InfoItemPropertySet combined =
              infoStore.CreatePropertySet(newSet.Properties, newSet.CompositeType);

            // Each mapper of the old set is reused or created for the same source against the
            // combined set. Its pairs are cleared, and each old pair is re-added with its target
            // looked up by name in the combined set.
            IEnumerable<PropertyMapping> mappers = infoStore.GetPropertySetMappers(oldSet);
            if (mappers != null) {
              foreach (PropertyMapping old in mappers) {
                PropertyMapping newMapper = infoStore.GetPropertyMapper(old.SourceSet, combined);
                if (newMapper == null) {
                  newMapper = infoStore.CreateDefaultPropertyMapping(old.SourceSet, combined);
                }

                foreach (PropertyPair pair in newMapper.Pairs) {
                  newMapper.Remove(pair);
                }

                foreach (PropertyPair pair in old.Pairs) {
                  newMapper.Add(pair.Source, combined[pair.Target.Name]);
                }

                infoStore.AddPropertiesMapper(newMapper);
              }
            }

            infoStore.CreateNewValueMappers(this._propertySet, combined);
            this._propertySet = combined;
          }
        } catch (Exception ex) {
          // On failure the original, unwidened set is still assigned below.
          Log.WriteLine(LogLevel.Error, this,
                        "Failed creating new property set of with required modification\n" +
                        "current set, {0}", _propertySet.Name, ex);
        }
      }

      // GetPropertiesToRemoveByName is evaluated before Execute, so it reads the list's children
      // set as it was before the new set is assigned. The command returns true whatever happens
      // above.
      new AssignNewPropertySetCommand(this._propertySet, _list.GetParentList(),
                                      GetPropertiesToRemoveByName()).
        Execute();

      return true;
    }

    /// <summary>
    /// Returns an empty list without a mapping. Otherwise it collects, once each, the names of the
    /// deletable, visible properties of the current children set that have no target in the
    /// mapping.
    /// </summary>
    private List<string> GetPropertiesToRemoveByName() {
      List<string> result = new List<string>();
      if (_mapping == null) {
        return result;
      }

      foreach (BusinessLogic.InfoItemProperty property in _list.ChildrenPropertySet) {
        if (property.CanBeDeleted && !property.IsHidden) {
          if (_mapping.GetTargetsOf(property) == null && !result.Contains(property.Name)) {
            result.Add(property.Name);
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Store type, location and URL are added only when FirstItem is set, followed by the set name
    /// when there is one.
    /// </summary>
    public override ArrayList GetParameters() {
      ArrayList parameters = new ArrayList();
      if (FirstItem != null) {
        parameters.Add(FirstItem.InfoStore.GetType().ToString());
        parameters.Add(FirstItem.InfoStore.Location.ToString());
        parameters.Add(_infoItem.Url);
      }

      if (_propertySet != null) {
        parameters.Add(_propertySet.Name);
      }
      return parameters;
    }
  }
}
