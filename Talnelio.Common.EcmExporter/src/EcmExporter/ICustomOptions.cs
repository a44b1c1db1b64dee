namespace Talnelio.Common.EcmExporter
{
    /// <summary>
    /// An exporter's own options object: the wizard saves it with its passwords encrypted and
    /// hands it back decrypted.
    /// </summary>
    public interface ICustomOptions
    {
        object GetPasswordEncryptedCustomOptions();
        object GetPasswordDecryptedCustomOptions();
        string GetPasswordFreeCustomOptions();
    }

    /// <summary>
    /// Reads an exporter's options object from the saved export parameters.
    /// </summary>
    public interface ICustomOptionsParser
    {
        object GetCustomOptions(System.Xml.XmlNode node);
    }
}
