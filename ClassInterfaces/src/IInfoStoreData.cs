/*
 * Describes an info store: its location, name, type and command count as XML attributes, plus
 * AddRoot for registering a named root URL.
 */
using System;
using System.Xml.Serialization;
using DPMT.Common.Utilities;

namespace ClassInterfaces
{
    public interface IInfoStoreData
    {
        #region Properties

        [XmlAttribute("Location")]
        InfoStoreLocation Location { get; set; }
        [XmlAttribute("Name")]
        string Name { get; set; }
        [XmlAttribute("Type")]
        InfoStoreType Type { get; set; }
        [XmlAttribute("NumberOfCommands")]
        int NumberOfCommands { get; set; }
        #endregion

        #region Methods

        void AddRoot(string rootName, string rootURL);
        #endregion
    }
}
