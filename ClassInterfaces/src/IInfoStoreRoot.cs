/*
 * Describes a named root entry whose name and URL serialize as XML attributes.
 */
using System.Xml.Serialization;

namespace ClassInterfaces
{
    public interface IInfoStoreRoot
    {
        #region Properties

        [XmlAttribute("Name")]
        string Name { get; set; }
        [XmlAttribute("Url")]
        string Url { get; set; }
        #endregion
    }
}
