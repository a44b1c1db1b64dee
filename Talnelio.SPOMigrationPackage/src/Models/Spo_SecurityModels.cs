/*
 * Plain data holders for a deployment's role definitions, role assignments per object linking role
 * ids to principal ids, and file attachments whose value is computed from their path at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Talnelio.SPOMigrationPackage.Models
{
	public class DeploymentRoles
	{
		public string Id { get; private set; }

		public List<Role> Roles { get; private set; }

		public DeploymentRoles()
		{
			// The parameterless form starts with an empty id and no roles, so Roles is never null.
			Id = "";
			Roles = new List<Role>();
		}

		public DeploymentRoles(string id, IEnumerable<Role> roles)
		{
			Id = id;
			// Roles are copied into a new list, so later changes to the caller's collection do not
			// reach this object.
			Roles = new List<Role>(roles);
		}
	}
	public class Role
	{
		public int RoleId { get; private set; }

		public string Title { get; private set; }

		public string Description { get; private set; }

		public ulong PermMask { get; private set; }

		public bool Hidden { get; private set; }

		public int RoleOrder { get; private set; }

		public int Type { get; private set; }

		public Role(int roleId, string title, string description, ulong permMask, bool hidden, int roleOrder, int type) 
		{
			RoleId = roleId;
			Title = title;
			Description = description;
			PermMask = permMask;
			Hidden = hidden;
			RoleOrder = roleOrder;
			Type = type;
		}
	}

	public class RoleAssignment
	{
		public string ObjectId { get; private set; }
		public string ObjectUrl { get; private set; }
		public int ObjectType { get; private set; }
		/// <summary>
		/// A public field, set to an empty list by the constructor and open to direct modification
		/// by any holder of the object.
		/// </summary>
		public List<Assignment> Assignments;

		public RoleAssignment(string objectId, string objectUrl, int objectType)
		{
			ObjectId = objectId;
			Assignments = new List<Assignment>();
			ObjectUrl = objectUrl;
			ObjectType= objectType;
		}
	}
	/// <summary>
	/// Pairs a role id with a principal id; both are plain integers and no lookup is done here.
	/// </summary>
	public class Assignment
	{
		public int RoleId { get; private set; }
		public int PrincipalId { get; private set; }
		public Assignment(int roleId, int principalId)
		{
			RoleId = roleId;
			PrincipalId = principalId;
		}
	}

	public class SpoAttachment
	{
        public string Id { get; private set; }
        public string Name { get; private set; }
        public string FilePath { get; private set; }
        public string FileValue { get; private set; }
        public SpoAttachment(string id,string name, string filepath) 
        {
            Id = id;
            Name = name;
            FilePath= filepath;
            // FileValue is computed only here, from Utils.CalculateMD5Hash on the path, and has no
            // other setter, so it stays as it was at construction.
            FileValue = Utils.CalculateMD5Hash(filepath);
        }

	}
}
