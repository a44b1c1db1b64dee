namespace Talnelio.Common.SPS2003Handler.Security
{
  public interface ISPSecurityEntity
  {
    /// <summary>
    /// The id is kept as a string, not a number.
    /// </summary>
    string SpsId
    {
      get;
      set;
    }

    /// <summary>
    /// Name = user name including domain, or group name
    /// </summary>
    string Name
    {
      get;
      set;
    }
  }
}
