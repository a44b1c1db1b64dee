/*
 * Adds folder metadata properties to the property sets under a selected folder, one property per
 * folder depth. Each leaf item's value is filled with the name of its ancestor folder at that
 * depth. ConcreteEnabled allows the command only for a composite item with property sets and only
 * when no target store is SPS2016 or SPS2019. ConcreteExecute builds a queue of folder levels with
 * BuildHierarchy and GetChildren, gathers every property set in the subtree and lets the form
 * return the properties to create. Property j is tied to queue level j, added as a clone to each
 * property set, and its values are written by AssignMetadataValues.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.GUI;

namespace Talnelio.DE2.GUI
{
    public class AssignFolderMetadataCommand : InfoStoreVisualManagerCommandBase
    {
        public AssignFolderMetadataCommand()
        {
        }

        public AssignFolderMetadataCommand(InfoStoreVisualManager manager, InfoItem infoItem) : base(manager, infoItem) { }

        public override string Description
        {
            get
            {
                return "Assign Folder Metadata";
            }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                if (base.ConcreteEnabled == false)
                    return false;
                if (!_manager.InfoStore.InfoProject.IsReady)
                    return false;


                if (this.FirstItem == null || FirstItem.IsBroken == true)
                    return false;
                // Target stores of any other type are skipped, and a single SPS2019 or SPS2016
                // target anywhere in the project disables the command.
                if (this.InfoStore != null)
                {
                    foreach (InfoStore infoStore in InfoStore.InfoProject.InfoStores)
                    {
                        if (infoStore.Location == InfoStoreLocation.Target)
                        {
                            if (!infoStore.InfoStoreType.Equals(InfoStoreType.SPS2019) &&
                                !infoStore.InfoStoreType.Equals(InfoStoreType.SPS2016))
                            {
                                continue;
                            }
                            return false;
                        }
                    }
                }

                if (FirstItem is CompositeInfoItem && ((CompositeInfoItem)FirstItem).ChildrenPropertySets.Count > 0)
                    return ((CompositeInfoItem)FirstItem).SupportsAssignFolderMetadata;
                return false;
            }
        }

        protected override bool ConcreteExecute()
        {
            CompositeInfoItem parent = FirstItem as CompositeInfoItem;
            if (parent == null)
                return false;
            var infoItemsQueue = this.BuildHierarchy(parent);
            var allDescendants = parent.AllCompositeDescendants;
            var propertySets = new InfoItemPropertySetCollection();
            var propSetNames = new List<string>();
            foreach (InfoItemPropertySet propertySet in parent.ChildrenPropertySets)
            {
                propertySets.Add(propertySet);
                propSetNames.AddRange(propertySet.Keys);
            }
            // Each set adds its keys to propSetNames once. The selected item's own sets are added
            // to propertySets first, and sets found on descendants are added after them.
            foreach (CompositeInfoItem item in parent.AllCompositeDescendants)
            {
                foreach (InfoItemPropertySet propertySet in item.ChildrenPropertySets)
                {
                    if (propertySets.Contains(propertySet) == false)
                    {
                        propertySets.Add(propertySet);
                        propSetNames.AddRange(propertySet.Keys);
                    }
                }
            }
            // The form is given the number of levels and the gathered key names. A null result
            // returns false before anything is changed.
            var propList = new AssignFoldersMetadataForm(infoItemsQueue.Count, propSetNames).DisplayForm();
            if (propList == null)
                return false;

            List<InfoItemProperty> addedProperties = new List<InfoItemProperty>();

            // Entry j of the form's list becomes the property for depth j, so the list must not
            // hold more entries than the queue has levels, or ElementAt here and Dequeue below
            // throw. Example: a selected folder A with subfolders B and C, and D inside B, gives
            // levels [A], [B, C], [D]. A Choice property for j = 1 then gets the list values B and
            // C.
            for (int j = 0; j < propList.Count; j++)
            {
                var prop = propList[j];
                InfoItemProperty metaDataProp = new InfoItemProperty(prop.Name, prop.Name, "Folder Metadata Property", prop.Type, true, true, true, false, null, true, true, false, false);
                if (prop.Type == PropertyType.Choice)
                {
                    List<string> parentToAttach = new List<string>();
                    foreach (var parentFolder in infoItemsQueue.ElementAt(j))
                    {
                        // The display name is preferred and the plain name is the fallback. The
                        // same rule picks the value written later, so every written value is one
                        // of these list entries.
                        string name = String.IsNullOrEmpty(parentFolder.DisplayName) ? parentFolder.Name : parentFolder.DisplayName;
                        if (!parentToAttach.Contains(name))
                        {
                            parentToAttach.Add(name);
                        }
                    }
                    metaDataProp.ListValues = parentToAttach;
                }

                addedProperties.Add(metaDataProp);
            }

            for (int j = 0; j < addedProperties.Count; j++)
            {
                InfoItemProperty prop = addedProperties[j];
                InfoItemCollection infoCollection = infoItemsQueue.Dequeue();
                // Each property set receives its own clone, and the values are written once per
                // clone, so every set gets the property with the same values.
                for (int i = 0; i < propertySets.Count; i++)
                {
                    InfoItemProperty cloneProp = prop.Clone();
                    propertySets[i].Add(cloneProp);
                    // Traverse all items in the collection
                    foreach (CompositeInfoItem peer in infoCollection.OfType<CompositeInfoItem>())
                    {
                        foreach (InfoItem childInfoItem in peer.Children)
                        {
                            AssignMetadataValues(childInfoItem, (String.IsNullOrEmpty(peer.DisplayName) ? peer.Name : peer.DisplayName), cloneProp);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Walks down through composite items and writes the value only on non-composite items, so
        /// folders themselves get no value. In the example, every leaf under B, at any depth,
        /// receives B for the depth-1 property.
        /// </summary>
        private void AssignMetadataValues(InfoItem item, string value, InfoItemProperty prop)
        {
            if (item is CompositeInfoItem)
            {
                foreach (var child in ((CompositeInfoItem)item).Children)
                {
                    AssignMetadataValues(child, value, prop);
                }
            }
            else
            {
                item.Properties[prop] = value;
            }
        }

        /// <summary>
        /// Level 0 holds only the selected folder, and each next level holds the composite children
        /// of the previous level, in order. The loop stops at the first empty level, which is not
        /// enqueued, so every queued level has at least one folder.
        /// </summary>
        private Queue<InfoItemCollection> BuildHierarchy(CompositeInfoItem parent)
        {
            var queue = new Queue<InfoItemCollection>();
            var col = new InfoItemCollection(parent);
            queue.Enqueue(col);
            int count = 0;
            InfoItemCollection tmpCol = col;
            do
            {
                tmpCol = GetChildren(tmpCol);
                count = tmpCol.Count;
                if (count > 0)
                {
                    queue.Enqueue(tmpCol);
                }
            } while (count != 0);
            return queue;
        }

        /// <summary>
        /// Only composite children are kept, which lets the foreach here cast every member of a
        /// later level to CompositeInfoItem.
        /// </summary>
        private InfoItemCollection GetChildren(InfoItemCollection parents)
        {
            var children = new InfoItemCollection();
            foreach (CompositeInfoItem parent in parents)
            {
                children.AddRange(parent.Children.OfType<CompositeInfoItem>());
            }
            return children;
        }
    }
}
