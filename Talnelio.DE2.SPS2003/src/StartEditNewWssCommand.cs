/*
 * Lets the user edit one selected SharePoint site through the same CreateNewWssForm used for
 * creation. When the site's Guid is empty, UpdateSiteAfterEdit applies every form value to the
 * local item, including a changed URL. ModifiyItemUrl and ModifyUrl carry that URL change down
 * through all descendants by swapping the last path segment. Otherwise only title, description
 * and, for non-root sites, navigation inheritance change, the last followed by a
 * ModifySitePropertiesCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;
using System.Windows.Forms;
using Talnelio.DE2.SPS2003;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.Security;
using Talnelio.Common.Commands;

namespace Talnelio.DE2.SPS2003
{
    public class StartEditNewWssCommand : InfoStoreVisualManagerCommandBase
    {
        public StartEditNewWssCommand() { }

        public StartEditNewWssCommand(InfoStoreVisualManager manager, InfoItem infoItem) : base(manager, infoItem) { }

        /// <summary>
        /// The command works on FirstItem alone.
        /// </summary>
        public override bool SupportsMultipleItems
        {
            get { return false; }
        }

        public override string Description
        {
            get { return "Edit site"; }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                    return false;
                if (!this.InfoStore.IsReady)
                    return false;
                if (this.InfoStore.Location == InfoStoreLocation.Disconnected)
                    return false;
                if (this.FirstItem == null || this.FirstItem.IsBroken || !(this.FirstItem is SPS2003Wss))
                    return false;
                // Sites with an empty Guid are always editable; others only when
                // IsInfoStoreTypeSps2007Plus accepts the store type.
                if (((SPS2003Wss)this.FirstItem).Guid == Guid.Empty)
                    return true;
                return InfoStoreUtility.IsInfoStoreTypeSps2007Plus(this.InfoStore.InfoStoreType);
            }
        }

        protected override bool ConcreteExecute()
        {
            // The form receives the site itself, not a parent as in StartCreateWssCommand.
            using (CreateNewWssForm formCreateNewWss = new CreateNewWssForm((SPS2003Wss)this.FirstItem))
            {
                if (formCreateNewWss.ShowDialog() != DialogResult.OK)
                    return false;

                // An empty Guid takes the full update path; otherwise only a few properties are
                // changed.
                if (((SPS2003Wss)this.FirstItem).Guid == Guid.Empty)
                {
                    //an existent web has been edited
                    UpdateSiteAfterEdit(formCreateNewWss.NewSiteUrl, formCreateNewWss.Title, formCreateNewWss.Description, formCreateNewWss.OwnerUser, formCreateNewWss.Language, formCreateNewWss.Template, formCreateNewWss.UseUniquePermissions, formCreateNewWss.InheritNavigation, formCreateNewWss.OnQuickLaunch, formCreateNewWss.OnTopNavigationBar);

                }
                else
                {
                    SPS2003Wss wss = (SPS2003Wss)this.FirstItem;
                    if (wss.Title == null || String.Compare(wss.Title, formCreateNewWss.Title) != 0)
                        wss.Title = formCreateNewWss.Title;
                    if (wss.Title == null || String.Compare(wss.Description, formCreateNewWss.Description) != 0)
                        wss.Description = formCreateNewWss.Description;
                    // Root sites keep their navigation setting; for other sites a change is stored
                    // and sent through ModifySitePropertiesCommand when that command is enabled.
                    if (wss.InheritNavigation != formCreateNewWss.InheritNavigation && !(wss is SPS2003RootWss))
                    {
                        wss.InheritNavigation = formCreateNewWss.InheritNavigation;
                        ModifySitePropertiesCommand command = new ModifySitePropertiesCommand(wss);
                        if (command.Enabled) command.Execute();
                    }
                }

                return true;
            }
        }


        protected void UpdateSiteAfterEdit(string url, string title, string description, ADUser owner, SPS2003Language language, SPS2003SiteTemplate template, bool userUniquePermissions,
            bool inheritNavigation, bool onQuickLaunch, bool onTopNavbar)
        {
            //here I do the update fo the SPWeb that has been founded and edited. No new item is created
            if (url != this.FirstItem.Url)
            {
                
                // The descendant rewrite runs only when the URLs still differ after trimming
                // surrounding spaces.
                SPS2003Wss existentWss = (SPS2003Wss)this.FirstItem;

                if (existentWss.Url.Trim() != url.Trim())
                {
                    //update url
                    int lastIndexOf = existentWss.Url.LastIndexOf('/');
                    int lengthToLastIndexOf = existentWss.Url.Trim().Substring(0, lastIndexOf).Length;
                    string existentWssOldName = existentWss.Url.Trim().Substring((lastIndexOf));
                    string existentWssNewName = url.Substring(url.Trim().LastIndexOf('/'));

                    //need update now url but not source name since old web still hasn't moved
                    existentWss.Url = url.Trim();
                    // Name follows the full new URL.
                    existentWss.Name = existentWss.Url;

                    //need to update the urls of all descendants, this way I definitely won't have in the first positions a space " " like in the previous sps2003 if the user created a wss with the wizard
                    //this wss will see in the first position a / and not a " ", otherwise in the update, from the previous modulo, was impossible.
                    InfoItemCollection existentWssChildren = existentWss.Children.Count > 0 ? new InfoItemCollection(existentWss.Children) : new InfoItemCollection(existentWss);
                    ModifiyItemUrl(existentWssChildren, lengthToLastIndexOf, existentWssOldName, existentWssNewName, new List<InfoItem> { existentWss });
                }
            }

            SPS2003Wss wss = (SPS2003Wss)this.FirstItem; //always equal to this.FirstItem
            // Title and description are compared and stored trimmed; a null current value is
            // replaced only by a non-empty new one.
            if ((wss.Title == null && !String.IsNullOrEmpty(title)) || (wss.Title != null && wss.Title.Trim() != title.Trim()))
                wss.Title = title.Trim();

            if ((wss.Description == null && !String.IsNullOrEmpty(description)) || (wss.Description != null && wss.Description.Trim() != description.Trim()))
                wss.Description = description.Trim();

            // The owner changes only on root sites that already have one; the AD user is matched
            // to an existing SPUser security entity, or a new one is created and registered on the
            // site before assignment.
            if (wss.Owner != null && owner != null && wss is SPS2003RootWss)
            {
                SPUser spOwner = null;
                //get spadsecurity entity for updated ad user
                foreach (SPUser user in wss.InfoStore.InfoStoreSecurity.GetItemSecurityEntities(wss).GetOfType<SPUser>())
                {
                    if (user.AdEntity == owner)
                    {
                        spOwner = user;
                        break;
                    }
                }

                //add new spaduser if not already added - otherwise nothing is changed
                if (spOwner == null)
                {
                    spOwner = new SPUser(owner, null);
                    wss.InfoStore.InfoStoreSecurity.AddItemSecurityEntity(wss, spOwner);
                }

                //update owner if changed
                wss.Owner = spOwner;
            }

            // Remaining settings are assigned only when they differ.
            if (wss.Language != language)
                wss.Language = language;

            if (wss.Template != template)
                wss.Template = template;

            if (wss.InheritNavigation != inheritNavigation)
                wss.InheritNavigation = inheritNavigation;

            if (wss.OnQuickLaunch != onQuickLaunch)
                wss.OnQuickLaunch = onQuickLaunch;

            if (wss.OnTopNavigationBar != onTopNavbar)
                wss.OnTopNavigationBar = onTopNavbar;
        }

        private void ModifiyItemUrl(InfoItemCollection items, int startUrlPosition, string oldUrlName, string newUrlName, List<InfoItem> handledItems)
        {
            // An empty collection or a null first entry throws; handledItems guards against
            // visiting an item twice across recursive calls.
            if (items == null || items.Count == 0 || items[0] == null)
                throw new ArgumentNullException("items");

            if (handledItems == null)
                handledItems = new List<InfoItem>();

            // Each item is skipped if already handled, or if its parent no longer lists it among
            // its children, which marks it as deleted.
            foreach (InfoItem item in items)
            {
                //if item is already processed, do not process it again
                if (handledItems.Contains(item))
                    continue;

                //if item is deleted, do not process it
                if (item.Parent != null && !item.Parent.Children.Contains(item))
                    continue;

                handledItems.Add(item);

                // For document libraries, lists and image libraries, the URL lives in the name of
                // the first children property set, which is rewritten and copied to Description.
                // Sites have their Url rewritten. Other items stay as they are but are still
                // recursed into.
                if (item is SPS2003BaseList && (item is SPS2003DocumentLibrary || item is SPS2003List || item is SPS2003ImageLibrary))
                {
                    CompositeInfoItem list = (CompositeInfoItem)item;
                    if (list.ChildrenPropertySets.Count > 0)
                    {
                        InfoItemPropertySet propertySetView = list.ChildrenPropertySets[0];
                        propertySetView.Name = ModifyUrl(propertySetView.Name, startUrlPosition, oldUrlName, newUrlName);
                        propertySetView.Description = propertySetView.Name;
                    }
                }
                else if (item is SPS2003Wss)
                    item.Url = ModifyUrl(item.Url, startUrlPosition, oldUrlName, newUrlName);
                

                // Recursion shares handledItems so the whole subtree is walked once.
                if (item is CompositeInfoItem && ((CompositeInfoItem)item).ChildCount > 0)
                    ModifiyItemUrl(new InfoItemCollection(((CompositeInfoItem)item).Children), startUrlPosition, oldUrlName, newUrlName, handledItems);
            }
        }

        private string ModifyUrl(string itemUrl, int urlStartPosition, string oldUrlName, string newUrlName)
        {
            itemUrl = itemUrl.TrimEnd(new char[] { '/', ' ' });
            string prefix = itemUrl.Substring(0, urlStartPosition);

            string suffix = string.Empty;
            if (itemUrl.Length > (urlStartPosition + oldUrlName.Length))
                suffix = itemUrl.Substring(urlStartPosition + oldUrlName.Length);

            return prefix + newUrlName + suffix;
        }
    }
}
