/*
 * Carries a role collection with an event, and the constructor rejects a null collection with
 * ArgumentNullException.
 */
using System;
namespace Talnelio.Common.Security {
	public class SecurityRoleCollectionEventArgs : EventArgs {
		public readonly SecurityRoleCollection Roles;

		public SecurityRoleCollectionEventArgs(SecurityRoleCollection roles) {
			if (roles == null) throw new ArgumentNullException("Roles");
			this.Roles = roles;
		}
	}
}
