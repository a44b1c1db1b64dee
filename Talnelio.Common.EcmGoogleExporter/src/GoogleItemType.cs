namespace Talnelio.Common.EcmGoogleExporter
{
    /// <summary>
    /// A kind of Google item, identified by its name; the shared instances are the fields of
    /// BuiltInItemTypes.
    /// </summary>
    public sealed class GoogleItemType
    {
        public GoogleItemType(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
