namespace Talnelio.Common.SPS2003Handler.Security
{
  /// <summary>
  /// Indicates the type of permission level (generic role), where None is not used.
  /// </summary>
  public enum SPRoleType
  {
    /// <summary>
    /// None is the default value and is documented as not used, so treat it as "no role".
    /// </summary>
    None,
    Guest, 
    Reader,       
    Contributor,
    WebDesigner,  
    Editor,
    Administrator,
    RestrictedGuest,
    System,
    RestrictedReader,
    Reviewer,
    Group,
    Reserved,
    WebApplication
  }
}
