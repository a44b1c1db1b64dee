/*
 * Models a SharePoint user identified by login name and assigns it a numeric string index the same
 * way SpoGroup does, so passing one used-index list to both gives users and groups a single
 * numbering.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.SPOMigrationPackage.Models
{
	/// <summary>
	/// Class that represent a SharePoint user
	/// </summary>
	public class SpoUser : ISpoSecurityEntity
	{
		public string Title { get; private set; }
		public string LoginName { get; private set; }

		public bool IsDomainGroup { get; private set; }
		public bool IsSiteAdmin { get; private set; }
		public bool IsDeleted { get; private set; }

		public string SystemId { get; private set; }

		public string SpsId { get; set; }

		public SpoUser(string title, string loginName, bool isDomainGroup, bool isSiteAdmin, bool isDeleted, string id, string systemId = "")
		{
			Title = title;
			LoginName = loginName;
			IsDomainGroup = isDomainGroup;
			IsSiteAdmin = isSiteAdmin;
			IsDeleted = isDeleted;
			SpsId = id;
			SystemId = systemId;
		}

		public override string ToString()
		{
			// Falls back to the login name when the title is null or empty.
			return (!string.IsNullOrEmpty(Title)) ? Title : LoginName;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			SpoUser other;

			if ((other = obj as SpoUser) == null)
				return false;

			return other.LoginName.Equals(LoginName, StringComparison.InvariantCultureIgnoreCase);
		}

		public override int GetHashCode()
		{
			// Hashing uses the same case-insensitive comparison as Equals, so in GetUserIndex's
			// dictionary, logins that differ only in letter case map to one index.
			return StringComparer.InvariantCultureIgnoreCase.GetHashCode(LoginName);
		}

		public string GetUserIndex(Dictionary<SpoUser, string> usersToUserIndex, List<string> userGroupusedIndex)
		{
			if (usersToUserIndex.TryGetValue(this, out string retVal))
				return retVal;

			// A new user's index is the used-list count plus one; with an empty list the first
			// user gets "1".
			var numOfUser = userGroupusedIndex.Count()+1;
			retVal = numOfUser.ToString();
			usersToUserIndex[this] = retVal;
			userGroupusedIndex.Add(retVal);
			usersToUserIndex[this] = retVal;
			return retVal;
		}
	}
}
