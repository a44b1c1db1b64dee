namespace Talnelio.Common.SPS2003Handler.Security
{
  /// <summary>
  /// Instance of class Group has a member groupType, which is one of the specific
  /// values in this enumeration.
  /// </summary>
  public enum GroupType
  {
    /// <summary>
    /// Unknown is first, so an uninitialized field has that value.
    /// </summary>
    Unknown,
    Owners,
    Viewers,
    Members,
    Visitors,
    Default,
    Administrators,
    Intranet,
    Internet,
    Everyone
  }
}
