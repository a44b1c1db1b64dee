/*
 * Represents the top SPS2003 area of a virtual server, holding login credentials and acting as the
 * root site from which folders get users and groups. Users and groups are read lazily from the
 * store's security service and cached. Setting or adding users clears the user cache first, so the
 * next read reloads it. GetSiteByWebID searches this area and its descendant sites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
    public class SPS2003HomeArea : SPS2003Area, ISPS2003RootSite
    {

		private SPUserCollection _usersCache;
		private SPGroupCollection _groupsCache;

        private readonly string _userName;
        private readonly string _password;

        /// <summary>
        /// Chains to the main constructor with no parent virtual server.
        /// </summary>
        public SPS2003HomeArea(string name, string title, SPS2003InfoStore infoStore, string url, Guid guid, string userName, string password, SPS2003Language language):this(name, title, infoStore, url, guid, userName, password, null, language)
        {
        }

        public SPS2003HomeArea(string name, string title, SPS2003InfoStore infoStore, string url, Guid guid, string userName, string password, SPS2003VirtualServer parent, SPS2003Language language)
            : base(infoStore, parent, language, url, name, title, guid)
        {
            _userName = userName;
            _password = password;
        }

        public string UserName { get { return _userName; } }

        public string Password { get { return _password; } }


		public void SetSpsUsers(SPUserCollection users)
		{
			// The cache is dropped before writing, so GetSpsUsers rebuilds it from the stored
			// entities.
			_usersCache = null;
			_infoStore.InfoStoreSecurity.SetItemSecurityEntities(this, users);
		}

		public SPUserCollection GetSpsUsers()
		{
			if (_usersCache == null)
			{
				SPUserCollection users =
					new SPUserCollection(_infoStore.InfoStoreSecurity.GetItemSecurityEntities(this).GetOfType<SPUser>());
				_usersCache = users;
			}
			return _usersCache;
		}

		public SPGroupCollection GetSpsGroups()
		{
			if (_groupsCache == null)
			{
				SPGroupCollection groups =
					new SPGroupCollection(_infoStore.InfoStoreSecurity.GetItemSecurityEntities(this).GetOfType<SPGroup>());
				_groupsCache = groups;
			}
			return _groupsCache;
		}


		public void AddSpsUser(SPUser user)
		{
			_usersCache = null;
			_infoStore.InfoStoreSecurity.AddItemSecurityEntity(this, user);
		}

		public SPS2003Site GetSiteByWebID(Guid webID)
		{
			// Breadth-first search starting with this area; only SPS2003Site children are
			// followed, and the result is null when no site has the given WebID.
			Queue<SPS2003Site> queue = new Queue<SPS2003Site>();
			queue.Enqueue(this);
			while (queue.Count > 0)
			{
				SPS2003Site site = queue.Dequeue();
				if (site.WebID == webID)
				{
					return site;
				}
				foreach (SPS2003Site s in site.Children.OfType<SPS2003Site>())
				{
					queue.Enqueue(s);
				}
			}
			return null;
		}



    }
}
