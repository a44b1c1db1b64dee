/*
 * Assigns a chosen property set to a list after user confirmation. If the target has properties
 * that cannot be removed, or the chosen set has read-only ones, a renamed replica is assigned in
 * its place. The replica gains the undeletable properties and marks the read-only ones deletable.
 * A default property mapping is built, and the assignment wizard replaces it when the list already
 * has items. Set names are then shuffled so that the assigned set is named after the list URL, and
 * AssignColumnSetToListCommand is started asynchronously. The visual manager is disposed after
 * every run, and GetParameters records the values needed to rebuild the command.
 */
using System.Threading;
using System.Windows.Forms;
using Talnelio.Common.Branding;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;
using Talnelio.DE2.SPS2003.MessageBoxes;
using Talnelio.DE2.SPS2003.Wizards;
using Talnelio.Common;

namespace Talnelio.DE2.SPS2003
{
  public class StartAssignColumnSetToListWizardCommand : InfoStoreVisualManagerCommandBase
  {
    /// <summary>
    /// May be replaced by the replica during execution, so GetParameters afterwards reports the
    /// replica's name.
    /// </summary>
    InfoItemPropertySet _propertySet;
    private readonly SPS2003BaseList _list;

    public StartAssignColumnSetToListWizardCommand(InfoStoreVisualManager manager,
                                                   InfoItemPropertySet propertySet,
                                                   SPS2003BaseList list)
      : base(manager, list)
    {
      if (propertySet == null) throw new System.ArgumentNullException("propertySet");
      if (list == null) throw new System.ArgumentNullException("list");
      // The property set and the list must belong to the same info store.
      if (propertySet.InfoStore != list.InfoStore) throw new System.ArgumentException("propertySet");
      _propertySet = propertySet;
      _list = list;
    }

    /// <summary>
    /// The message that describes this command
    /// </summary>
    public override string Description
    {
      get { return "Assign property set to List"; }
    }

    /// <summary>
    /// This command can be executed asynchronously
    /// </summary>
    public override bool CanExecuteAsync { get { return true; } }

    /// <summary>
    /// Opens appropriate assignment wizard
    /// </summary>
    protected override bool ConcreteExecute()
    {
      try
      {
        // A reference comparison; assigning the list's current set only shows a notice.
        if (_propertySet == _list.ChildrenPropertySet)
        {
          MessageBoxManager.Instance.Show(_manager.VisualContainer == null ? null : _manager.VisualContainer.CurrentForm,
                                          "AssignColumnsToListHasNoEffect", _list.Url, _propertySet.Name);
          return false;
        }
        SPS2003InfoStore infoStore = _list.InfoStore;

        System.Collections.Generic.List<InfoItemProperty> undeletedTargetProperties;
        System.Collections.Generic.List<InfoItemProperty> readOnlySource;
        // Fills both lists with conflicts: target properties that cannot be removed, and read-only
        // properties in the chosen set.
        infoStore.GetUndeletedPropertiesOnAssign(_list.ChildrenPropertySet, _propertySet,
                                                 out undeletedTargetProperties, out readOnlySource);
        string hintMessage = "";
        bool isCall = false;
        if (undeletedTargetProperties.Count > 0)
        {
          hintMessage += " - Target has properties that cannot be removed.\n";
          isCall = true;
        }
        if (readOnlySource.Count > 0)
        {
          hintMessage += " - Assigned property set has read only properties. " +
                         "These properties will be created in the target " +
                         "as non-read only.\n";
          isCall = true;
        }
        if (isCall)
        {
          hintMessage = "Cannot assign the selected property set to the target location " +
                        "for the following reasons:\n" +
                        hintMessage +
                        "\nThe target will be assigned as a replica of the selected property set " +
                        "with appropriate modifications. \n\n";
        }

        // With conflicts, the reasons are put in front of the replica question.
        string confirmMessagePattern = isCall
                                         ? hintMessage + "Assign replica of property set '{0}' to List '{1}'?"
                                         : "Assign property set '{0}' to List '{1}'?";
        if (MessageBoxManager.Instance.Show(_manager.VisualContainer == null ? null : _manager.VisualContainer.CurrentForm,
          string.Format(confirmMessagePattern, _propertySet.Name, _list.Url), Branding.ProductName,
                                       MessageBoxButtons.YesNo,
                                       MessageBoxIcon.Exclamation) != DialogResult.Yes)
        {
          return false;
        }
        if (isCall)
        {
          // The replica drops the read-only restriction on source properties and adds clones of
          // any undeletable target property missing by name.
          InfoItemPropertySet replica = _propertySet.DuplicatePropertySet();
          foreach (InfoItemProperty property in readOnlySource)
          {
            InfoItemProperty replicaProperty = replica[property.Name];
            if (replicaProperty != null)
              replicaProperty.CanBeDeleted = true;
          }
          foreach (InfoItemProperty property in undeletedTargetProperties)
          {
            if (replica[property.Name] == null)
              replica.Add(property.Clone());
          }
          LockCookie cookie = new LockCookie();
          try
          {
            // Held while a free name is picked and the replica is renamed, and released in
            // finally.
            cookie = infoStore.PropertySetsRWLock.AcquireOrUpgradeToWriterLock(-1);
            string newName = _propertySet.Name;
            // The base name drops trailing digits and spaces. For example, "Docs 2" gives base
            // "Docs". If "Docs 2" is taken, "Docs 1", "Docs 2" and so on are tried until one is
            // free.
            newName = newName.TrimEnd(StringSplits.Digits).TrimEnd(StringSplits.Space);
            string strName = _propertySet.Name;
            int i = 1;
            InfoItemPropertySetCollection collection = infoStore.PropertySets;
            while (collection[strName] != null)
            {
              strName = newName + " " + i;
              ++i;
            }
            if (replica.Name != strName)
              infoStore.RenamePropertySet(replica, strName);
            replica.InfoStore = infoStore;
            _propertySet = replica;
          }
          finally
          {
            infoStore.PropertySetsRWLock.ReleaseOrDowngradeFromWriterLock(ref cookie);
          }
        }
        PropertyMapping mapping = new PropertyMapping(_list.ChildrenPropertySet, _propertySet);
        System.Collections.Generic.IEnumerable<PropertyPair> defMapping = _list.InfoStore.GetDefaultPropertyPairs(mapping);
        mapping.AddRange(defMapping);
        // The wizard runs only for lists with items. Cancelling it, or leaving it unfinished,
        // aborts without renaming anything.
        if (_list.ChildCount > 0)
        {
          var wizard = new AssignPropertySetWizard(_propertySet, _list);
          wizard.RunWizard();
          wizard.Terminate();
          if (wizard.Canceled || !wizard.Finished)
          {
            return false;
          }
          mapping = wizard.Mapping;
        }
        string newPropertySetName = infoStore.NewPropertySetName(_list.ChildrenPropertySet.CompositeType);
        // If the list's set is not named after its URL, any other set holding that name moves to a
        // fresh name. Otherwise the list's own set becomes "<url> (Previous)", with " 1", " 2" and
        // so on appended while that name is taken.
        if (string.Compare(_list.ChildrenPropertySet.Name, _list.Url, true) != 0)
        {
          InfoItemPropertySet propertySet = infoStore.PropertySets[_list.Url];
          if (propertySet != null)
            infoStore.RenamePropertySet(propertySet, newPropertySetName);
        }
        else
        {
          string name = _list.Url + " (Previous)";
          LockCookie cookie = new LockCookie();
          try
          {
            cookie = infoStore.PropertySetsRWLock.AcquireOrUpgradeToWriterLock(-1);
            string newName = name;
            int i = 1;
            InfoItemPropertySetCollection collection = infoStore.PropertySets;
            while (collection[name] != null)
            {
              name = newName + " " + i;
              ++i;
            }
          }
          finally
          {
            infoStore.PropertySetsRWLock.ReleaseOrDowngradeFromWriterLock(ref cookie);
          }
          // The rename happens after the lock is released.
          infoStore.RenamePropertySet(_list.ChildrenPropertySet, name);
        }
        // The assigned set takes the list URL as its name.
        if (string.Compare(mapping.TargetSet.Name, _list.Url, true) != 0)
        {
          infoStore.RenamePropertySet(mapping.TargetSet, _list.Url);
        }
        new AssignColumnSetToListCommand(mapping.TargetSet, _list, mapping).ExecuteAsync();
        return true;
      }
      finally
      {
        // Runs on every exit path, including early returns and exceptions.
        _manager.Dispose();
        _manager = null;
      }
    }

    /// <summary>
    /// Returns the source InfoStore type combined with the path of the selected item as parameters.
    /// This is needed so that CommandManager can later deserialize (reconstruct) this command.
    /// </summary>
    public override System.Collections.ArrayList GetParameters()
    {
      // Order: store type name, store location and item URL, only when there is a first item; then
      // the property set name whenever it is set.
      System.Collections.ArrayList ps = new System.Collections.ArrayList();
      if (FirstItem != null)
      {
        ps.Add(FirstItem.InfoStore.GetType().ToString());
        ps.Add(FirstItem.InfoStore.Location.ToString());
        ps.Add(_infoItem.Url);
      }
      if (_propertySet != null)
      {
        ps.Add(_propertySet.Name);
      }
      return ps;
    }


  }
}
