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
    /// The entity's id in the Deployer's store (SecurityEntity.Id).
    /// </summary>
    int Id
    {
      get;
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
