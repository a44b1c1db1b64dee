using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Talnelio.Common.Win32Security
{
    /// <summary>
    /// Access rights of a file or folder, one bit each, as the file-system store lists them as
    /// permissions (FILE_TRAVERSE takes the bit after FILE_EXECUTE so the two stay apart).
    /// </summary>
    [Flags]
    public enum FileAccessType : uint
    {
        FILE_READ_DATA = 0x1,
        FILE_WRITE_DATA = 0x2,
        FILE_APPEND_DATA = 0x4,
        FILE_READ_EA = 0x8,
        FILE_WRITE_EA = 0x10,
        FILE_EXECUTE = 0x20,
        FILE_TRAVERSE = 0x40,
        FILE_READ_ATTRIBUTES = 0x80,
        FILE_WRITE_ATTRIBUTES = 0x100,
        DELETE = 0x10000,
        READ_CONTROL = 0x20000,
        WRITE_DAC = 0x40000,
        WRITE_OWNER = 0x80000,
        SYNCHRONIZE = 0x100000,
        ACCESS_SYSTEM_SECURITY = 0x1000000,
        MAXIMUM_ALLOWED = 0x2000000
    }

    /// <summary>
    /// The parts of a security descriptor to read.
    /// </summary>
    [Flags]
    public enum SECURITY_INFORMATION : uint
    {
        OWNER_SECURITY_INFORMATION = 0x1,
        GROUP_SECURITY_INFORMATION = 0x2,
        DACL_SECURITY_INFORMATION = 0x4
    }

    public enum SID_NAME_USE
    {
        SidTypeUser,
        SidTypeGroup,
        SidTypeDomainGroup,
        SidTypeWellKnownGroup,
        SidTypeUnknown
    }

    public enum AceType
    {
        ACCESS_ALLOWED_ACE_TYPE,
        ACCESS_DENIED_ACE_TYPE
    }

    /// <summary>
    /// A security identifier with its account name where it can be resolved.
    /// </summary>
    public class Sid
    {
        private readonly SecurityIdentifier _sid;

        internal Sid(SecurityIdentifier sid)
        {
            _sid = sid;
        }

        public string SidString
        {
            get { return _sid.Value; }
        }

        /// <summary>
        /// DOMAIN\name, or the SID string when it doesn't resolve.
        /// </summary>
        public string CanonicalName
        {
            get
            {
                try
                {
                    return _sid.Translate(typeof(NTAccount)).Value;
                }
                catch (Exception)
                {
                    return _sid.Value;
                }
            }
        }

        /// <summary>
        /// Built-in and well-known identifiers (Everyone, BUILTIN\Administrators) are groups; the
        /// kind of a domain account is not known here.
        /// </summary>
        public SID_NAME_USE NameUse
        {
            get { return _sid.IsAccountSid() ? SID_NAME_USE.SidTypeUnknown : SID_NAME_USE.SidTypeWellKnownGroup; }
        }
    }

    public class Ace
    {
        public Sid Sid { get; internal set; }
        public AceType Type { get; internal set; }
        public FileAccessType AccessType { get; internal set; }
    }

    public class AceAccess : Ace
    {
        public bool IsInherited { get; internal set; }
    }

    /// <summary>
    /// The owner and access entries of a file or folder, read through the framework's file
    /// security.
    /// </summary>
    public sealed class SecurityDescriptor : IDisposable
    {
        public Sid Owner { get; private set; }
        public IList<Ace> Dacl { get; private set; }

        public static SecurityDescriptor GetFileSecurity(string path, SECURITY_INFORMATION information)
        {
            var sections = AccessControlSections.None;
            if ((information & SECURITY_INFORMATION.OWNER_SECURITY_INFORMATION) != 0)
                sections |= AccessControlSections.Owner;
            if ((information & SECURITY_INFORMATION.GROUP_SECURITY_INFORMATION) != 0)
                sections |= AccessControlSections.Group;
            if ((information & SECURITY_INFORMATION.DACL_SECURITY_INFORMATION) != 0)
                sections |= AccessControlSections.Access;

            FileSystemSecurity security = Directory.Exists(path)
                ? (FileSystemSecurity)Directory.GetAccessControl(path, sections)
                : File.GetAccessControl(path, sections);

            var descriptor = new SecurityDescriptor { Dacl = new List<Ace>() };
            var owner = security.GetOwner(typeof(SecurityIdentifier)) as SecurityIdentifier;
            if (owner != null)
                descriptor.Owner = new Sid(owner);
            if ((sections & AccessControlSections.Access) != 0)
            {
                foreach (FileSystemAccessRule rule in security.GetAccessRules(true, true, typeof(SecurityIdentifier)))
                {
                    descriptor.Dacl.Add(new AceAccess
                    {
                        Sid = new Sid((SecurityIdentifier)rule.IdentityReference),
                        Type = rule.AccessControlType == AccessControlType.Deny ? AceType.ACCESS_DENIED_ACE_TYPE : AceType.ACCESS_ALLOWED_ACE_TYPE,
                        AccessType = (FileAccessType)(uint)rule.FileSystemRights,
                        IsInherited = rule.IsInherited
                    });
                }
            }
            return descriptor;
        }

        public void Dispose()
        {
        }
    }
}
