/*
 * Models a SharePoint group with its members and hands out numeric string indexes that callers
 * keep in a dictionary and a used-index list, so each group keeps one stable index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.SPOMigrationPackage.Models
{
	/// <summary>
	/// Class that represent a SharePoint Group
	/// </summary>
	public class SpoGroup : ISpoSecurityEntity
	{
		public string SpsId { get; set; }
		public string Name { get; private set; }
		public string Description { get; private set; }
		public string OwnerId { get; private set; }
		public bool IsOwnerUser { get; private set; }
		public List<SpoUser> Members { get; private set; }

		public SpoGroup(string spsId, string name, string description, string ownerId, bool isOwnerUser, List<SpoUser> members = null)
		{
			SpsId = spsId;
			Name = name;
			Description = description;
			OwnerId = ownerId;
			IsOwnerUser = isOwnerUser;
			// A null member list becomes an empty list, so Members is never null after
			// construction.
			Members = members ?? new List<SpoUser>();
		}

		public override string ToString()
		{
			return Name;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			var other = obj as SpoGroup;

			if (other == null)
				return false;

			// Two groups are equal when their names match ignoring case.
			return other.Name.Equals(Name, StringComparison.InvariantCultureIgnoreCase);
		}

		public override int GetHashCode()
		{
			return SpsId.GetHashCode();
		}

		public string GetGroupIndex( Dictionary<SpoGroup, string> groupsToGroupIndex, List<string> userGroupUsedIndex)
		{
			
			// A group already in the dictionary keeps its index; otherwise it takes the used-list
			// count plus one, e.g. three used entries give "4".
			if (groupsToGroupIndex.TryGetValue(this, out string retVal))
				return retVal;

			var numOfUser = userGroupUsedIndex.Count()+1;
			retVal = numOfUser.ToString();
			userGroupUsedIndex.Add(retVal);
			groupsToGroupIndex[this] = retVal;
			return retVal;
		}
	}

}
