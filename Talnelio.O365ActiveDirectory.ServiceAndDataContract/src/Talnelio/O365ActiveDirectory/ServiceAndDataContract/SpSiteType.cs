namespace Talnelio.O365ActiveDirectory.ServiceAndDataContract
{
    public enum SpSiteType
    {
        Unknown
    }
}
