/*
 * A list of users with name lookups that ignore case. It converts to SecurityEntityCollection
 * either implicitly or through ToSecurityEntityCollection, and both build a new collection of the
 * same users.
 */
using System.Collections.Generic;
using System;
namespace Talnelio.Common.Security {
	[Serializable]
	public class UserCollection : List<User> {

		public UserCollection(User user) {
			// A null user gives an empty collection instead of a null entry.
			if (user == null) return;
			Add(user);
		}

		public UserCollection(IEnumerable<User> users)
			: base(users) {
		}

		public UserCollection(int capacity)
			: base(capacity) {
		}

		public UserCollection()
			: base() {
		}

		public static implicit operator SecurityEntityCollection(UserCollection userCollection) {
			return new SecurityEntityCollection(userCollection.ConvertAll<SecurityEntity>(delegate(User user) {
				return user;
			}));
		}

		public SecurityEntityCollection ToSecurityEntityCollection() {
			return new SecurityEntityCollection(this.ConvertAll<SecurityEntity>(delegate(User user) {
				return user;
			}));
		}

		public User FindUserByName(string name) {
			foreach (User user in this) {
				// The true argument ignores case, and the first match in list order wins.
				if (string.Compare(user.Name, name, true) == 0) {
					return user;
				}
			}
			return null;
		}

		/// <summary>
		/// Unmatched names are skipped, so the result can be shorter than names, and a repeated
		/// name returns the same user twice.
		/// </summary>
		public IEnumerable<User> FindUsersByName(string[] names) {
			List<User> results = new List<User>();
			for (int i = 0; i < names.Length; i++) {
				string entityName = names[i];
				User user = FindUserByName(entityName);
				if (user != null) {
					results.Add(user);
				}
			}
			return results;
		}

		public bool HasUserByName(string name) {
			return FindUserByName(name) != null;
		}
	}
}
