/*
 * An abstract, serializable web part whose property values live in an XML element, and
 * CreateWebPart picks the V2 or V3 subclass from that XML. Subclasses supply property get, set and
 * delete and build the cached Fields list, which CopyPropertiesTo and Clone then use to move data
 * between instances.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using Talnelio.Common.SPS2007Handler;


namespace Talnelio.Common.SPS2003Handler
{
  /// <summary>
  /// Fixes the contract name and namespace; the KnownType and XmlInclude entries let both
  /// serializers accept V2 and V3 instances where this base type is declared.
  /// </summary>
  [DataContract(Name="TzSPWebPart", Namespace="http://schemas.datacontract.org/2004/07/Talnelio.Common.SPS2007Handler")]
  [Serializable]
  [KnownType(typeof(TzSPWebPartV2))]
  [KnownType(typeof(TzSPWebPartV3))]
  [XmlInclude(typeof(TzSPWebPartV2))]
  [XmlInclude(typeof(TzSPWebPartV3))]
  public abstract class TzSPWebPart : ICloneable
  {
    public const string V3_WEB_PART_XML_NAMESPACE = "<webPart xmlns=\"http://schemas.microsoft.com/WebPart/v3\">";
    protected const string V2_WEB_PART_NAMESPACE = "http://schemas.microsoft.com/webpart/v2";
    protected const string V3_WEB_PART_NAMESPACE = "http://schemas.microsoft.com/WebPart/v3";
    protected List<string> _fields;
    protected abstract void PopulateFields();
    public abstract string GetPropertyValue(string property);
    public abstract void SetPropertyValue(string property, string value);
    public abstract void DeletePropertyValue(string property);

    /// <summary>
    /// Order puts WebPartXml before ZoneId and ZoneIndex during deserialization, and it has to come
    /// first because the V2 zone setters write into that XML.
    /// </summary>
    [DataMember(Order=0)]
    public abstract XmlElement WebPartXml { get; set; }

    [DataMember(Order=1)]
    public abstract string ZoneId { get; set; }

    [DataMember(Order=2)]
    public abstract string ZoneIndex { get; set; }

    [DataMember(Order=3)]
    public abstract string UniqueId { get; set; }

    [DataMember]
    public abstract string Type { get; set; }

    [DataMember]
    public abstract string Assembly { get; set; }

    public abstract TzSPWebPartVType VType { get; }

    private WebPartMappingEntry _mapping;

    /// <summary>
    /// A plain text search of the inner XML for the V3 webPart opening tag, the same text as
    /// V3_WEB_PART_XML_NAMESPACE. The element's own tag is not checked, and any other spelling of
    /// that tag gives a V2 part.
    /// </summary>
    public static TzSPWebPart CreateWebPart(XmlElement webPartXml, string type, string assembly)
    {
      if (webPartXml.InnerXml.IndexOf("<webPart xmlns=\"http://schemas.microsoft.com/WebPart/v3\">") >= 0)
      {
        return new TzSPWebPartV3(webPartXml, type, assembly);
      }
      return new TzSPWebPartV2(webPartXml, type, assembly);
    }

    protected virtual void FixWebPart()
    {
    }

    /// <summary>
    /// Copies only the fields the target lacks and skips ZoneIndex and ZoneId in any letter case,
    /// then assigns the mapping, zones and SourceZoneId through the target's setters.
    /// </summary>
    public virtual void CopyPropertiesTo(TzSPWebPart webPart)
    {
      foreach (string text in Fields)
      {
        if (string.Compare(text, "ZoneIndex", true) != 0 && string.Compare(text, "ZoneId", true) != 0 && !webPart.Fields.Contains(text))
        {
          webPart.SetPropertyValue(text, GetPropertyValue(text));
        }
      }
      webPart.Mapping = Mapping;
      webPart.ZoneId = ZoneId;
      webPart.ZoneIndex = ZoneIndex;
      webPart.SourceZoneId = SourceZoneId;
    }

    [DataMember]
    public string SourceZoneId { get; set; }

    [DataMember]
    public bool IsSingleWebPartZone { get; set; }

    public string Title
    {
      get
      {
          return GetPropertyValue(d.nr(37185));
      }
    }

    /// <summary>
    /// PopulateFields runs only while _fields is null, so the list is built once and then cached,
    /// and a null result tries again on the next access.
    /// </summary>
    public List<string> Fields
    {
      get
      {
        if (_fields == null)
        {
          PopulateFields();
        }
        return _fields;
      }
    }

    [DataMember]
    public WebPartMappingEntry Mapping
    {
      get
      {
        return _mapping;
      }
      set
      {
        _mapping = value;
      }
    }

    [DataMember]
    public bool Committed { get; set; }

    [DataMember]
    public string CommitError { get; set; }

    /// <summary>
    /// MemberwiseClone shares references, so the field list, mapping and WebPartXml are replaced
    /// with copies and later edits to the clone do not reach the original.
    /// </summary>
    public object Clone()
    {
        var webPart = (TzSPWebPart) MemberwiseClone();
        webPart.ZoneId = ZoneId;
        webPart.ZoneIndex = ZoneIndex;
        if (_fields != null)
          webPart._fields = new List<string>(_fields); //clone fields

        if (_mapping != null)
          webPart.Mapping = new WebPartMappingEntry(_mapping.AutoPopulate, _mapping.SourceType, _mapping.TargetType, _mapping.SourceAssembly, _mapping.TargetAssembly, _mapping.Properties.Clone() as PropertyEntry[]);
        webPart.Assembly = Assembly;
        webPart.SourceZoneId = SourceZoneId;
        webPart.Type = Type;
        webPart.UniqueId = UniqueId;
        webPart.WebPartXml = WebPartXml.Clone() as XmlElement;
        return webPart;
    }
  }
}
