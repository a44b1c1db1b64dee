/*
 * Specializes the shared access control list for this handler. Every typed Add overload narrows
 * its mask to a 32-bit unsigned value and passes it to the base AddEntry, and the mask getters
 * read back the first allow mask of a member's entry. The Xml property writes the entries out as a
 * Permissions document split into Users, Groups and Roles sections. FromXml reads member entries,
 * resolves each member ID against a Site and adds it with its mask. Members that the site cannot
 * resolve are logged and left out rather than failing the whole load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Talnelio.Common.Security;

namespace Talnelio.Common.SPS2003Handler.Security
{
    [Serializable]
    public class SPPermissionCollection : AccessControlList
    {

        /// <summary>
        /// Chains to the owner constructor with null, so the list starts empty and has no owner
        /// object.
        /// </summary>
        public SPPermissionCollection() : this(null) { }

        /// <summary>
        /// Initialize <see cref="SPPermissionCollection"/> instance
        /// </summary>
        /// <param name="owner"></param>
        public SPPermissionCollection(object owner)
            : base(owner)
        {

        }

        /// <summary>
        /// Owner is null here, and the member is added at once with the given mask, so the
        /// collection starts with exactly one entry.
        /// </summary>
        public SPPermissionCollection(SecurityEntity member, SPRights permissionMask)
            : this(null, member, permissionMask)
        {

        }

        /// <summary>
        /// Create a new instance of <see cref="SPPermissionCollection"/> with the specified parameters
        /// </summary>
        /// <param name="member">Represent the owner of the collection</param>
        /// <param name="permissionMask">The rights mask</param>
        public SPPermissionCollection(SecurityEntity member, PortalRight permissionMask)
            : this(null, member, permissionMask)
        {
            
        }

        /// <summary>
        /// Create a new instance of <see cref="SPPermissionCollection"/> with the specified parameters
        /// </summary>
        /// <param name="owner">represent owner of the object</param>
        /// <param name="member">Represent the owner of the collection</param>
        /// <param name="permissionMask">The rights mask</param>
        public SPPermissionCollection(object owner, SecurityEntity member, SPRights permissionMask)
            : this(owner, member, (uint)(SPRights)permissionMask)
        {

        }

        /// <summary>
        /// Create a new instance of <see cref="SPPermissionCollection"/> with the specified parameters
        /// </summary>
        /// <param name="member">Represent the owner of the collection</param>
        /// <param name="permissionMask">The rights mask</param>
        public SPPermissionCollection(object owner, SecurityEntity member, PortalRight permissionMask)
            : this(owner, member, (uint)permissionMask)
        {
            
        }
        /// <summary>
        /// Create a new instance of <see cref="SPPermissionCollection"/> with the specified parameters
        /// </summary>
        /// <param name="owner" />
        /// <param name="member">Represent the owner of the collection</param>
        /// <param name="permissionMask">The rights mask</param>
        public SPPermissionCollection(object owner, SecurityEntity member, uint permissionMask)
            : base(owner)
        {
            // Every mask-taking constructor ends here; the single member and its mask become the
            // first entry through the uint Add overload.
            Add(member, permissionMask);
        }

        /// <summary>
        /// Creates a new <see cref="SPPermission" />
        /// </summary>
        /// <param name="member">The owner of the permission</param>
        /// <param name="permissionMask">the mask to user in the permission</param>
        public void Add(SecurityEntity member, string permissionMask)
        {
            // Null and empty strings are rejected before any number parsing is tried.
            if (string.IsNullOrEmpty(permissionMask))
            {
                throw new SPS2003HandlerException("Invalid Permission Mask");
            }
            // The unsigned maximum is matched as text first because Convert.ToInt32 cannot hold
            // it; "4294967295" goes straight to Add with uint.MaxValue.
            if (string.Compare(permissionMask, uint.MaxValue.ToString(), true) == 0)
            {
                this.Add(member, uint.MaxValue);
                return;
            }
            // Any other mask is parsed as a signed 32-bit number and its bits are reinterpreted as
            // uint, so "-1" also yields 4294967295, while "2147483648" makes Convert throw an
            // OverflowException.
            var maskValue = Convert.ToInt32(permissionMask);
            this.Add(member, (uint)maskValue);
        }
        /// <summary>
        /// Creates a new <see cref="SPPermission" />
        /// </summary>
        /// <param name="member">The owner of the permission</param>
        /// <param name="permissionMask">the mask to user in the permission</param>
        public void Add(SecurityEntity member, SPRights permissionMask)
        {
            // Casts the SPRights flags to uint and reuses the uint overload, so any bits above the
            // low 32 would be dropped.
            this.Add(member, (uint)permissionMask);
        }
        /// <summary>
        /// Creates a new <see cref="SPPermission" />
        /// </summary>
        /// <param name="member">The owner of the permission</param>
        /// <param name="permissionMask">the mask to user in the permission</param>
        public void Add(SecurityEntity member, PortalRight permissionMask)
        {
            // Same narrowing as the SPRights overload, applied to portal rights.
            this.Add(member, (uint)permissionMask);
        }

        /// <summary>
        /// Creates a new <see cref="SPPermission" />
        /// </summary>
        /// <param name="member">The owner of the permission</param>
        /// <param name="permissionMask">the mask to user in the permission</param>
        public void Add(SecurityEntity member, uint permissionMask)
        {
            // All mask overloads meet here and hand the member and mask to the base class's
            // AddEntry.
            AddEntry(member, permissionMask);
        }

        public void Add(object ace)
        {
            // Only AccessControlListEntry instances are accepted; anything else, including null,
            // for which the type test is false, throws SPS2003HandlerException.
            if (ace is AccessControlListEntry)
            {
                AddEntry(ace as AccessControlListEntry);
                return;
            }
            throw new SPS2003HandlerException("Invalid parameter. Parameter must be type of AccessControlListEntry");
        }



        /// <summary>
        /// Role-definition entries go through a different AddEntry overload than mask entries.
        /// </summary>
        public void Add(SecurityEntity member, SPRoleDefinition role)
        {
            AddEntry(member, role);
        }

        /// <summary>
        /// Reinterprets the 64-bit mask from GetRightsMask as WSS SPRights flags and throws in the
        /// same cases.
        /// </summary>
        public SPRights GetWSSRightsMask(SecurityEntity secEntity)
        {
            return (SPRights)GetRightsMask(secEntity);
        }
        /// <summary>
        /// Reinterprets the same mask as portal rights instead of WSS rights.
        /// </summary>
        public PortalRight GetPortalRightsMask(SecurityEntity secEntity)
        {
            return (PortalRight)GetRightsMask(secEntity);
        }


        /// <summary>
        /// Looks up the member's entry through the base GetAccessControlEntry first and, if that
        /// finds nothing, by matching Uid across all entries; only the first allow mask is
        /// returned.
        /// </summary>
        public ulong GetRightsMask(SecurityEntity secEntity)
        {
            AccessControlListEntry ace = GetAccessControlEntry(secEntity);
            if (ace == null)
            {
                // The fallback compares Uid values, so a different object carrying the same Uid
                // still finds the entry.
                ace = this.AsParallel().FirstOrDefault(e => e.Entity.Uid == secEntity.Uid);
            }
            if (ace == null)
            {
                // A member with no entry is reported as a NullReferenceException rather than as an
                // empty mask.
                throw new NullReferenceException("Invalid AccessControlListEntry");
            }
            if (ace.AllowMask == null || ace.AllowMask.Length == 0)
            {
                throw new NullReferenceException("Invalid AllowMask");
            }
            // Only the first element of the allow mask array is used; any further elements are
            // ignored.
            return ace.AllowMask[0];
        }

        /// <summary>
        /// Finds an entry by its entity's Uid string and returns null when none matches; the lock
        /// is taken on the collection instance itself for the length of the search.
        /// </summary>
        public AccessControlListEntry this[string securityEntryUid]
        {
            get
            {
                lock (this)
                {
                    return this.AsParallel().FirstOrDefault(e => e.Entity.Uid.Equals(securityEntryUid));
                }
            }
        }

        /// <summary>
        /// Reports the WSS repository's empty mask as the no-permission value for this list.
        /// </summary>
        public override SecurityPermission PermissionNoPermissions
        {
            get { return SPS2003WSSPermissionRepository.EmptyMask; }
        }

        /// <summary>
        /// Parses the Xml string into a fresh XmlDocument on every access and returns its
        /// Permissions root element.
        /// </summary>
        public System.Xml.XmlNode XmlNode
        {
            get
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(Xml);
                return doc.DocumentElement;
            }
        }

        public string Xml
        {
            get
            {

                // Entries are sorted into buckets first, so that each section is written in one
                // block whatever the order of the list.
                var users = new List<AccessControlListEntry>();
                var roles = new List<AccessControlListEntry>();
                var groups = new List<AccessControlListEntry>();
                foreach (var e in this)
                {
                    var se = e.Entity;
                    // Each entry lands in at most one bucket: users, groups, or roles other than
                    // Guest and Administrator; entries of any other entity type are not written.
                    if (se is SPUser)
                    {
                        users.Add(e);
                    }
                    else if (se is SPGroup)
                    {
                        groups.Add(e);
                    }
                    else if (se is SPRole && ((SPRole)se).Type != SPRoleType.Guest && ((SPRole)se).Type != SPRoleType.Administrator)
                    {
                        roles.Add(e);
                    }
                }

                var sb = new System.Text.StringBuilder();
                sb.Append("<Permissions>");
                // One XmlDocument is reused for every element; each LoadXml replaces its content
                // before OuterXml is appended.
                var doc = new XmlDocument();
                sb.Append("<Users>");
                foreach (var item in users)
                {
                    // Users start from their own XML, and the mask is added to it as an attribute.
                    doc.LoadXml(((SPUser)item.Entity).Xml);
                    // The first allow mask is cast to int before formatting, so a mask of
                    // uint.MaxValue is written as -1, which the string Add overload maps back to
                    // the same bits.
                    doc.DocumentElement.SetAttribute("PermissionMask", ((int)item.AllowMask[0]).ToString());
                    sb.Append(doc.OuterXml);
                }
                // Line breaks separate the sections; the elements within a section have none
                // between them.
                sb.Append("</Users>\r\n<Groups>");
                foreach (var item in groups)
                {
                    // Groups are written only by name and mask, without an ID.
                    doc.LoadXml("<Group/>");
                    doc.DocumentElement.SetAttribute("GroupName", item.Entity.Name);
                    doc.DocumentElement.SetAttribute("PermissionMask", ((int)item.AllowMask[0]).ToString());
                    sb.Append(doc.OuterXml);
                }
                sb.Append("</Groups>\r\n<Roles>");
                foreach (var item in roles)
                {
                    // Roles are likewise written by name and mask only.
                    doc.LoadXml("<Role/>");
                    doc.DocumentElement.SetAttribute("RoleName", item.Entity.Name);
                    doc.DocumentElement.SetAttribute("PermissionMask", ((int)item.AllowMask[0]).ToString());
                    sb.Append(doc.OuterXml);
                }
                sb.Append("</Roles>\r\n</Permissions>");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Reads each child of the root element as one member entry, using MemberIsUser and
        /// MemberGlobal to choose between a user, a cross-site group or a site role lookup on
        /// parentSite. The attributes read here (MemberID, Mask) are not the ones the Xml property
        /// writes.
        /// </summary>
        public static SPPermissionCollection FromXml(string xml, Site parentSite)
        {
            try
            {
                // Null or empty input is raised as a NullReferenceException, which the catch below
                // logs and rethrows.
                if (string.IsNullOrEmpty(xml))
                {
                    throw new NullReferenceException("Invalid XML");
                }
                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xml);
                var result = new SPPermissionCollection();
                foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
                {
                    var memberID = SPSUtils.GetNodeAttr(node, "MemberID");
                    // The mask stays a string and goes through the string Add overload, so an
                    // empty or null Mask throws there and ends the whole load.
                    var mask = SPSUtils.GetNodeAttr(node, "Mask");
                    var isUser = SPSUtils.GetNodeAttrBool(node, "MemberIsUser");
                    var isGlobal = SPSUtils.GetNodeAttrBool(node, "MemberGlobal");
                    // MemberIsUser takes precedence over MemberGlobal; a node with neither flag is
                    // treated as a site role.
                    if (isUser)
                    {
                        // Users are looked up by ID first, then by the UserLogin attribute.
                        var user = parentSite.GetUserById(memberID);
                        if (user == null)
                        {
                            var userLogin = SPSUtils.GetNodeAttr(node, "UserLogin");
                            user = parentSite.GetUserByLoginName(userLogin);
                            // A user found only by login gets the XML member ID as its SpsId when
                            // it had none and the XML supplies one.
                            if (user != null && string.IsNullOrEmpty(user.SpsId) && !string.IsNullOrEmpty(memberID))
                            {
                                user.SpsId = memberID;
                            }
                        }
                        if (user != null)
                        {
                            result.Add(user, mask);
                        }
                        else
                        {
                            // Unresolved members are logged and skipped, so the result can hold
                            // fewer entries than the XML has nodes.
                            Log.WriteLine("SPS2003Handler", "{0} with ID '{1}' wasn't found in Site '{2}'", typeof(SPUser).Name, memberID, parentSite.Url);
                        }
                    }
                    else if (isGlobal)
                    {
                        var group = parentSite.GetGroupById(memberID);
                        if (group != null)
                        {
                            result.Add(group, mask);
                        }
                        else
                        {
                            Log.WriteLine("SPS2003Handler", "{0} with ID '{1}' wasn't found in Site '{2}'", typeof(SPGroup).Name, memberID, parentSite.Url);
                        }
                    }
                    else
                    {
                        var role = parentSite.GetRoleById(memberID);
                        if (role != null)
                        {
                            result.Add(role, mask);
                        }
                        else
                        {
                            Log.WriteLine("SPS2003Handler", "{0} with ID '{1}' wasn't found in Site '{2}'", typeof(SPRole).Name, memberID, parentSite.Url);
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                // Logs the input XML, then rethrows the original exception unchanged, keeping its
                // stack trace.
                Log.WriteLine("SPS2003Handler","Failed to extract Permissions from XML:\r\n{0}", xml, ex);
                throw;
            }
        }
    }
}
