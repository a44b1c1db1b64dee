namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// Specifies who can view checked out items
    /// </summary>
    public enum DraftVisibilityType
    {
        /// <summary>
        /// Only items that have been approved or published or are checked in for the first time
        /// are visible to others.  Item that have been checked out and that have not been previously
        /// approved are visible only to the user that has the item checked out
        /// </summary>
        Reader,

        /// <summary>
        /// All item versions are visible to users who have contributor privileges.  Item that have been checked out and that have not been previously
        /// approved are visible only to the user that has the item checked out
        /// </summary>
        Author,

        /// <summary>
        /// All item versions are visible to users with Approve permission or other permission levels above
        /// </summary>
        Approver
    }
}
