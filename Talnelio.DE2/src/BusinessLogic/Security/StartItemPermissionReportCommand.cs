/*
 * Writes permission reports for the selected item and its descendants, then passes each saved file
 * to Utils.ExecuteFile. A depth-first walk with a stack visits items. An item is reported only
 * when it has its own security definitions and an ACL, and it is skipped when its ACL inherits,
 * directly or through ancestors, from an item already reported. Once the XML length passes
 * 10,000,000 after an item, the current report is saved and a fresh one is started in the same
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.BusinessLogic.Security
{
    public class StartItemPermissionReportCommand : InfoStoreVisualManagerCommandBase
    {
        #region private members

        private ItemPermissionReport _report;
        private readonly InfoStore _sourceInfoStore;
        private readonly InfoStoreSecurity _sourceSecurity;

        #endregion

        #region Constructors

        public StartItemPermissionReportCommand(InfoStoreVisualManager manager, InfoItem item)
            : base(manager, item)
        {
            // Store and security are captured at construction, so later changes to the manager's
            // store do not affect an execution.
            _sourceInfoStore = manager.InfoStore;
            _sourceSecurity = _sourceInfoStore.InfoStoreSecurity;
        }
        #endregion

        #region Public Properties

        public override string Description
        {
            get { return "View Permissions Report"; }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                // Enabled for a ready store with a ready project, a first item that is not broken,
                // and security that has definitions and at least one permission for that item.
                InfoStore store = _manager.InfoStore;
                InfoItem item = FirstItem;
                return
                    store.IsReady &&
                    store.InfoProject.IsReady &&
                    item != null &&
                    !item.IsBroken &&
                    store.InfoStoreSecurity != null &&
                    store.InfoStoreSecurity.HasSecurityDefinitions(item) &&
                    store.InfoStoreSecurity.GetPermissions(item).Count > 0;
            }
        }
        #endregion

        #region Public Methods
        protected override bool ConcreteExecute()
        {
            // A folder named with the current local time under the project's Reports folder; every
            // split report and group member file of this run goes there.
            string fullReportPath = Path.Combine(_sourceInfoStore.InfoProject.ProjectFolder, "Reports") + "\\Security Users Permissions Reports " + DateTime.Now.ToString().Replace(':', '_').Replace('/', '_');
            _report = new ItemPermissionReport(fullReportPath);
            // addedItems holds the reported items that later items are checked against;
            // onStackItems only ever holds the starting item.
            var addedItems = new HashSet<InfoItem>();
            var onStackItems = new HashSet<InfoItem>();
            var currentStack = new Stack<InfoItem>();
            currentStack.Push(_infoItem);
            onStackItems.Add(_infoItem);
            string newSavedReport;
            var savedReports = new List<string>();
            while (currentStack.Count > 0)
            {
                // Children are pushed before the popped item is processed, and every parent is
                // processed before its children are popped, so an ancestor is already in
                // addedItems when a descendant is checked.
                InfoItem item = currentStack.Pop();

                var cItem = item as CompositeInfoItem;
                if (cItem != null)
                {
                    foreach (InfoItem child in cItem.Children)
                    {
                        // A child without security definitions is pushed only when it is a
                        // folder, so that its own descendants are still visited.
                        if (_sourceSecurity.HasSecurityDefinitions(child) || child is CompositeInfoItem)
                        {
                            currentStack.Push(child);
                        }
                    }
                }

                if (!_sourceSecurity.HasSecurityDefinitions(item))
                {
                    continue;
                }

                AccessControlList acl = _sourceSecurity.GetReadOnlyPermissions(item);
                if (acl == null)
                {
                    continue;
                }
                // Only the starting item bypasses the inheritance check and is always reported
                // when it has an ACL.
                if (!onStackItems.Contains(item))
                {
                    AccessControlList aclOwner = acl;
                    bool skip = false;
                    // Follows InheritFromParent up through the owners' parents; for example, a
                    // file whose ACL inherits from a folder already reported is skipped, because
                    // its entries would repeat the folder's.
                    while (aclOwner.InheritFromParent)
                    {
                        aclOwner = _sourceSecurity.GetReadOnlyPermissions(((InfoItem)aclOwner.Owner).Parent);
                        if (addedItems.Contains((InfoItem)aclOwner.Owner))
                        {
                            skip = true;
                            break;
                        }
                    }
                    if (skip)
                    {
                        continue;
                    }
                }
                SecurityPermissionCollection allPermissions = _sourceSecurity.GetPermissions(item);
                // Every ACL entity is registered for the item before any Perm element, matching
                // the order CreateGlobalEntityNode and CreatePermissionNode expect.
                foreach (AccessControlListEntry aclEntry in acl)
                {
                    SecurityEntity entity = aclEntry.Entity;
                    _report.CreateGlobalEntityNode(item, entity);
                }
                foreach (SecurityPermission permission in allPermissions)
                {
                    XmlNode permissionNode = _report.CreatePermissionNode(item, permission);
                    foreach (AccessControlListEntry aclEntry in acl)
                    {
                        SecurityEntity entity = aclEntry.Entity;
                        SecurityPermissionCollection allowedPermissions = aclEntry.GetAllowedPermissions(allPermissions);
                        _report.AddItemUserPermissions(item, entity, allowedPermissions, permissionNode, permission);
                    }
                }
                addedItems.Add(item);

                // Checked after each item, so a saved file can exceed the limit by one item's
                // output.
                if (_report.Xml.Length > 10000000)
                {
                    newSavedReport = _report.Save();
                    // An empty path means the folder could not be created, so it is left out of
                    // the files that are opened.
                    if (!string.IsNullOrEmpty(newSavedReport))
                        savedReports.Add(newSavedReport);
                    _report = new ItemPermissionReport(fullReportPath);
                }
            }

            newSavedReport = _report.Save();
            if (!string.IsNullOrEmpty(newSavedReport))
                savedReports.Add(newSavedReport);

            foreach (string report in savedReports)
                Utils.ExecuteFile(report, true);

            return true;
        }

        #endregion
    }
}
