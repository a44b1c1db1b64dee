namespace Talnelio.Common.SPS2007SPOMigrationApiService
{
    /// <summary>
    /// Kind of record an id is checked against; the service casts it to the data store's DataType,
    /// so the members keep the same order.
    /// </summary>
    public enum DataType
    {
        Credential,
        MigrationPackage
    }
}
