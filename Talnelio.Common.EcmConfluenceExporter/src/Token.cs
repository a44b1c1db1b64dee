namespace Talnelio.Common.EcmConfluenceExporter
{
    /// <summary>
    /// A session token handed out by the server at login; empty means no session.
    /// </summary>
    public class Token
    {
        public string Value { get; set; }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// State kept for one export run.
    /// </summary>
    public class ExporterContext
    {
    }
}
