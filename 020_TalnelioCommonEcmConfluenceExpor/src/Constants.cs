namespace Talnelio.Common.EcmConfluenceExporter
{
    /// <summary>
    /// Names shared by the exporter's parts.
    /// </summary>
    public static class Constants
    {
    }
}
