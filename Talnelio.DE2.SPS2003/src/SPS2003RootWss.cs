/*
 * Extends a WSS site with root-level services: a per-instance list of custom site templates, user
 * and group access delegated to the info store security object, and a search of the site tree by
 * web ID. The constructors chain down to the base site constructor. When the info store or
 * property bag is not given, they take the info store from the parent and pass a null property
 * bag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.Security;

namespace Talnelio.DE2.SPS2003
{
    public class SPS2003RootWss : SPS2003Wss, ISPS2003RootSite
    {
        #region Construction

        public SPS2003RootWss(CompositeInfoItem parent, string url, string name, string title, string description, 
                              Guid guid, SPS2003Language language, SPS2003SiteTemplate template      
                              )
            : this((SPS2003InfoStore)parent.InfoStore, parent, url, name, title, description, guid, language, template)
        {
        }

        public SPS2003RootWss(SPS2003InfoStore infoStore, CompositeInfoItem parent, string url, string name, string title, string description,
                        Guid guid, SPS2003Language language, SPS2003SiteTemplate template) : this(infoStore, parent, url, name, title, description, guid, language, template, null)
        {
        }

        public SPS2003RootWss(SPS2003InfoStore infoStore, CompositeInfoItem parent, string url, string name, string title, string description, 
                        Guid guid, SPS2003Language language, SPS2003SiteTemplate template, Dictionary<string, string> propertyBag)
            : base(infoStore, parent, url, name, title, description, guid, language, template, propertyBag)
        {
        }

        #endregion

        #region Fields

        /// <summary>
        /// Reset to null whenever users are set or added through this class.
        /// </summary>
        protected SPUserCollection _usersCache = null;
        protected List<SPS2003SiteTemplate> _customTemplates = new List<SPS2003SiteTemplate>();

        #endregion

        #region Security Functions

        public void SetSpsUsers(SPUserCollection users)
        {
            _usersCache = null;
            _infoStore.InfoStoreSecurity.SetItemSecurityEntities(this, users);
        }        
        #endregion

        #region Custom functions

        public void AddCustomSiteTemplate(SPS2003SiteTemplate customSiteTemplate)
        {
            // A null template throws NullReferenceException, and a template already in the list
            // (found by Contains, which uses Equals) throws DEUnexpectedException; nothing is
            // added in either case.
            if (customSiteTemplate == null)
                throw new NullReferenceException("customSiteTemplate");

            if(_customTemplates.Contains(customSiteTemplate))
            {
                throw new Common.DEUnexpectedException("customSiteTemplate");
            }

            _customTemplates.Add(customSiteTemplate);
        }

        public SPS2003SiteTemplate GetCustomSiteTemplate(string name)
        {
            foreach (var siteTemplate in _customTemplates)
            {
                // Hidden templates are never returned. Names must match exactly, the first match
                // in insertion order wins, and the result is null when nothing matches.
                if (!siteTemplate.IsHidden && name == siteTemplate.Name)
                    return siteTemplate;
            }
            return null;
         }

        public SPGroupCollection GetSpsGroups()
        {
            // Both getters cast the store's security object to SPSInfoStoreSecurity, so any other
            // security type throws InvalidCastException.
            return ((SPSInfoStoreSecurity)_infoStore.InfoStoreSecurity).GetSiteSPGroups(this);
        }

        public SPUserCollection GetSpsUsers()
        {
            return ((SPSInfoStoreSecurity)_infoStore.InfoStoreSecurity).GetSiteSPUsers(this);
        }

        public void AddSpsUser(SPUser user)
        {
            _usersCache = null;
            _infoStore.InfoStoreSecurity.AddItemSecurityEntity(this, user);
        }

        /// <summary>
        /// Returns all custom templates that defined for farm.
        /// </summary>
        /// <returns>List of defined custom templates</returns>        
       public List<SPS2003SiteTemplate> CustomSiteTemplates
        {
            get
            {
                    // Hands out the internal list itself, so additions made through it skip the
                    // checks in AddCustomSiteTemplate.
                    return _customTemplates;
            }
        }
        #endregion

       /// <summary>
       /// Searches this site and all of its child sites for the site with the given Web ID.
       /// In SharePoint, every site in the farm should have a unique Web ID 
       /// </summary>
       /// <param name="webID">Site web ID</param>
       /// <returns>The matching site, or null if none is found</returns>
       public SPS2003Site GetSiteByWebID(Guid webID)
       {
           // Breadth-first walk starting with this site. Only children that are SPS2003Site are
           // queued, so lists and other items are skipped, and a matching child is returned before
           // any grandchild is checked.
           Queue<SPS2003Site> sitesQueue = new Queue<SPS2003Site>();
           sitesQueue.Enqueue(this);

           while (sitesQueue.Count > 0)
           {
               SPS2003Site currentSite = sitesQueue.Dequeue();
               
               if (currentSite.WebID == webID)
               {
                   return currentSite;
               }

               foreach (SPS2003Site siteChild in currentSite.Children.OfType<SPS2003Site>())
               {
                   sitesQueue.Enqueue(siteChild);     
               }

           }

           // Null once every reachable site has been checked without a match.
           return null;
       }
    }
}
