/*
 * Wraps a group collection as event arguments, rejecting null at construction; the readonly field
 * is then set once.
 */
using System;
namespace Talnelio.Common.Security {
	public class SecurityGroupCollectionEventArgs : EventArgs {
		public readonly GroupCollection Groups;

		public SecurityGroupCollectionEventArgs(GroupCollection Groups) {
			// Groups is never null for handlers.
			if (Groups == null) throw new ArgumentNullException("Groups");
			this.Groups = Groups;
		}
	}
}
