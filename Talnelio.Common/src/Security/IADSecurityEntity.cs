namespace Talnelio.Common.Security
{
    /// <summary>
    /// A user or group read from Active Directory (or from a source that stands for it), known by its SID.
    /// </summary>
    public interface IADSecurityEntity
    {
        string Name { get; set; }

        string DisplayName { get; set; }

        string Uid { get; set; }

        string Sid { get; set; }

        string Email { get; set; }

        bool IsGroup { get; }

        bool IsOnlineEntity { get; set; }
    }
}
