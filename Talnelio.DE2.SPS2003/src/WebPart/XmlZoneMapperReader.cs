/*
 * Builds an XmlZoneMapper from the zone mapping XML named in the settings. Each Mapping under the
 * ZoneMapper element becomes a ZoneMapperEntry: its Match children set the source and target
 * property conditions, and its Zones elements become ZonePairs.
 */
namespace Talnelio.DE2.SPS2003.WebPart {
    using System;
    using System.Xml;

    public class XmlZoneMapperReader : IZoneMapperReader {
        private readonly XmlZoneMapperReaderSettings _settings;

        public XmlZoneMapperReader(XmlZoneMapperReaderSettings settings) {
            this._settings = settings;
        }

        #region IZoneMapperReader Members

        public IZoneMapper Read() {
            var zoneMapper = new XmlZoneMapper();

            var doc = new XmlDocument();
            doc.Load(this._settings.FileName);

            var mappings = doc.SelectNodes("ZoneMapper//Mapping");
            if (mappings != null) {
                foreach (XmlNode mapping in mappings) {
                    ZoneMapperEntry entry = new ZoneMapperEntry();
                    var match = mapping.SelectSingleNode("Match");
                    // Match and Zones must exist. A missing Source or Target child leaves that
                    // condition's Property and Value null.
                    foreach (XmlNode child in match.ChildNodes) {
                        if (child.Name == "Source") {
                            entry.SourceProperty.Property = child.Attributes["Property"].Value;
                            entry.SourceProperty.Value = child.Attributes["Value"].Value;

                        }
                        else if (child.Name == "Target") {
                            entry.TargetProperty.Property = child.Attributes["Property"].Value;
                            entry.TargetProperty.Value = child.Attributes["Value"].Value;

                        }
                    }


                    var zones = mapping.SelectSingleNode("Zones");
                    foreach (XmlNode zone in zones.ChildNodes) {
                        // Comments and other non-element nodes among the zones are skipped. Source
                        // and Target attributes are required.
                        if (zone.NodeType != XmlNodeType.Element) continue;
                        var pair = new ZonePair();
                        pair.SourceZone = zone.Attributes["Source"].Value;
                        pair.TargetZone = zone.Attributes["Target"].Value;

                        bool isSingleWebPartZone;
                        // SingleWebPartZone is optional; when it is absent or not parseable as
                        // true or false, the pair keeps false.
                        if (zone.Attributes["SingleWebPartZone"] != null && Boolean.TryParse(zone.Attributes["SingleWebPartZone"].Value, out isSingleWebPartZone)) {
                            pair.IsSingleWebPartZone = isSingleWebPartZone;
                        }
                        // Pairs go straight into the list, so AddPair's null check is not
                        // involved.
                        entry.ZonePairs.Add(pair);
                    }

                    zoneMapper.AddEntry(entry);
                }
            }


            return zoneMapper;
        }

        #endregion
    }
}
