/*
 * Turns an item's metadata into a PropertyCollection by matching each metadata key to a property
 * definition of the given MSOList, copying that definition and filling in the item's value. URL
 * values and non-empty rich text notes are rewritten through helpers that need a source ECM type.
 * That type is worked out at most once per call from the value under the fixed GUID key and is
 * then shared by later properties. Keys with no matching definition are left out, so the result
 * can hold fewer entries than the metadata.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Xml;
using Talnelio.Common.SPS2007Handler;

using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SP2013OnlineHandler
{
    /// <summary>
    /// The item-metadata builder of PropertyCollection, from 043's copy of that class. The class is built
    /// from 050 (Talnelio.Common.SPS2003Handler); this builder needs 043's MSOList, so it stays here beside
    /// its only caller, SP2013RemoteContentsManager.
    /// </summary>
    internal static class PropertyCollectionFromItemMetaData
    {
        public static PropertyCollection CreateFromItemMetaData(SPS2007Handler.ItemMetadata metaData, MSOList list)
        {
            // Stays empty until first needed, then is filled from the GUID key's value by the URL
            // or Note branch.
            string remote_ecm_type = string.Empty;
            PropertyCollection pc = new PropertyCollection(metaData.Properties.Count);

            foreach (var key in metaData.Properties)
            {
                Property oldProp;

                //Since the key is {PropertyBag] and the list name is different it is missing so I will create it 
                if (key.Key == "{DFC8691F-2432-4741-B780-3CAE3235A612}")
                {
                    oldProp = new Property(key.Key, "PropertyBag", PropertyType.Note, key.Value);
                }
                else
                {
                    oldProp = list.Properties.GetPropertyByName(key.Key);
                }
                if (oldProp == null)
                {
                    // The lookup is retried with the escaped underscore collapsed, e.g.
                    // "A_x005F_B" becomes "A_B"; if that also finds nothing, the key is skipped.
                    string NewName = key.Key.Replace("_x005F_", "_");
                    oldProp = list.Properties.GetPropertyByName(NewName);
                    if (oldProp == null)
                    {
                        continue;
                    }
                }

                // The value is set on the result of Clone, not on the list's own definition
                // object.
                Property prop = oldProp.Clone() as Property;
                switch (prop.Type)
                {
                    case PropertyType.URL:
                        {
                            object val = key.Value;
                            if (val != null)
                            {
                                string data = val.ToString();
                                if (!string.IsNullOrEmpty(data))
                                {
                                    object ecmType;
                                    if (remote_ecm_type == string.Empty && metaData.Properties.TryGetValue(
                                            "{DFC8691F-2432-4741-B780-3CAE3235A612}", out ecmType))
                                    {
                                        remote_ecm_type = DERemoteUtilityInternal.GetSourceEcmType(Convert.ToString(ecmType));
                                    }
                                    // A URL value may be "address, description". E.g. for "abc,
                                    // Home" the comma is at 3, urlOnly is "abc" and the text from
                                    // index 5 is "Home", which differs, so only "abc" is resolved,
                                    // its commas become %2C, and ", Home" is appended unchanged.
                                    int commaPosition = data.IndexOf(',');
                                    string urlOnly = string.Empty;

                                    if (commaPosition != -1)
                                        urlOnly = data.Substring(0, commaPosition);

                                    // A comma at index 0, or a description equal to the address,
                                    // sends the whole text to the resolver instead; Math.Min keeps
                                    // the start index in range for a trailing comma such as
                                    // "abc,".
                                    if (commaPosition > 0 && !(urlOnly.Equals(data.Substring(Math.Min(commaPosition + 2, data.Length)))))
                                    {
                                        prop.Value = Talnelio.Common.OnlineCommonUtils.LRSHelperForCommit.ResolveLinkPropertyValue(urlOnly, remote_ecm_type, "").ToString().Replace(",", "%2C") 
                                            + data.Substring(commaPosition);
                                        break;
                                    }
                                    prop.Value = Talnelio.Common.OnlineCommonUtils.LRSHelperForCommit.ResolveLinkPropertyValue(data, remote_ecm_type, "");
                                    break;
                                }
                            }
                            // Null or empty URL values are kept as they are.
                            prop.Value = val;
                            break;
                        }

                    case PropertyType.Note:
                        {
                            // Only rich and enhanced rich text notes holding a non-empty string
                            // are rewritten; other notes, including non-string values, keep the
                            // raw value.
                            if (prop.NoteTextType == NoteTextTypeEnum.EnhancedRichText || prop.NoteTextType == NoteTextTypeEnum.RichText)
                            {
                                if (!string.IsNullOrEmpty(key.Value as string))
                                {
                                    object ecmType;
                                    string uidValue = string.Empty;

                                    if (metaData.Properties.TryGetValue(
                                            "{DFC8691F-2432-4741-B780-3CAE3235A612}", out ecmType))
                                    {
                                        if (remote_ecm_type == string.Empty)
                                            remote_ecm_type = DERemoteUtilityInternal.GetSourceEcmType(Convert.ToString(ecmType));
                                        // The UID is read again for every rich text note, unlike
                                        // the ECM type, which is kept once found.
                                        uidValue = DERemoteUtilityInternal.GetUID(Convert.ToString(ecmType));
                                    }

                                    string txt;
                                    // The text produced by TryFixHtml is used whatever the call
                                    // returns.
                                    DERemoteUtilityInternal.TryFixHtml(key.Value.ToString(),remote_ecm_type, uidValue, list.ParentSiteUrl, out txt);
                                    prop.Value = txt;
                                    break;

                                }
                            }
                            prop.Value = key.Value;
                            break;
                        }
                    default:
                        prop.Value = key.Value; break;
                }



                // Entries follow the enumeration order of the metadata dictionary.
                pc.Add(prop);
            }

            return pc;

        }
    }
}
