using System;
namespace Talnelio.Common.Security {
	public class SecurityGroupCollectionEventArgs : EventArgs {
		public readonly SecurityGroupCollection Groups;

		public SecurityGroupCollectionEventArgs(SecurityGroupCollection Groups) {
			// Groups is never null for handlers.
			if (Groups == null) throw new ArgumentNullException("Groups");
			this.Groups = Groups;
		}
	}
}
