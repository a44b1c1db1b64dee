/*
 * Picks a target zone for a source web part zone by walking zone mapping entries in the order they
 * were added. An entry applies when a named property on the source item and one on the target item
 * both hold the configured values, ignoring case; the welcome-page lookup skips that check. The
 * first applicable entry holding a pair for the zone name decides, and null means nothing matched.
 */
namespace Talnelio.DE2.SPS2003.WebPart {
    using System;
    using System.Collections.Generic;
    using Talnelio.Common.SPS2003Handler;
    using Talnelio.Common;
    using Talnelio.DE2.BusinessLogic;

    /// <summary>
    /// A property display name and the value it must have, as read from a Match element.
    /// </summary>
    public class PropertyValuePair {

        public string Property { get; set; }

        public string Value { get; set; }

        public override string ToString() {
            return string.Format("{0}: {1}", Property, Value);
        }
    }

    public class XmlZoneMapper : IZoneMapper {

        private readonly List<ZoneMapperEntry> _entries;

        public XmlZoneMapper() {
            this._entries = new List<ZoneMapperEntry>();
        }

        public void AddEntry(ZoneMapperEntry entry) {
            if (entry == null) {
                throw new ArgumentNullException("entry");
            }

            this._entries.Add(entry);
        }

        public ZonePair GetTargetZonePair(InfoItemPropertyCollection sourceProperties, InfoItemPropertyCollection targetProperties, string zoneName) {
            foreach (var zoneMapperEntry in this._entries) {
                var isMatch = false;
                try {
                    // The target property is read only when the source one has a value. A null
                    // value on either side means no match for this entry.
                    object sourcePropertyValue = sourceProperties.GetPropertyValueByDisplayName(zoneMapperEntry.SourceProperty.Property);
                    object targetPropertyValue = null;
                    if (sourcePropertyValue != null) {
                        targetPropertyValue = targetProperties.GetPropertyValueByDisplayName(zoneMapperEntry.TargetProperty.Property);
                    }
                    if (targetPropertyValue != null) {
                        isMatch = zoneMapperEntry.SourceProperty.Value.Equals(sourcePropertyValue.ToString(), StringComparison.OrdinalIgnoreCase) &&
                                  zoneMapperEntry.TargetProperty.Value.Equals(targetPropertyValue.ToString(), StringComparison.OrdinalIgnoreCase);
                    }

                    if (isMatch) {
                        foreach (var zonePair in zoneMapperEntry.ZonePairs) {
                            // Zone names compare ordinally and case-sensitively. An applicable
                            // entry without the zone lets the search go on to later entries.
                            if (zonePair.SourceZone == zoneName) {
                                return zonePair;
                            }
                        }
                    }
                }
                catch (Exception e) {
                    // Any exception is logged and ends the whole search with null, skipping the
                    // remaining entries.
                    Log.WriteLine(LogLevel.Error, this, "Error trying to find matching zone from zone mapping file for source zone '{0}'", new object[] { zoneName, e });
                    return null;
                }
            }

            return null;
        }

        public ZonePair GetTargetZonePairForWelcomePage(string zoneName) {
            foreach (var zoneMapperEntry in this._entries) {
                try {
                    // Match conditions are ignored here, so the first pair with this source zone
                    // in any entry wins.
                    foreach (var zonePair in zoneMapperEntry.ZonePairs) {
                        if (zonePair.SourceZone == zoneName) {
                            return zonePair;
                        }
                    }
                }
                catch (Exception e) {
                    Log.WriteLine(LogLevel.Error, this, "Error trying to find matching zone for welcome page from zone mapping file for source zone '{0}'", new object[] { zoneName, e });
                    return null;
                }
            }

            return null;
        }
    }
}
