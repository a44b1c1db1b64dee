namespace Talnelio.Common.SPS2003Handler
{
    public class AzureCredentialsHolder
    {
        [System.Xml.Serialization.XmlAttribute]
        public string AccountName { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string AccountKey { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public bool IsSPOProvidedAzure { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public bool UseEncryption { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public bool IsMigrationAPI { get; set; }
    }
}
