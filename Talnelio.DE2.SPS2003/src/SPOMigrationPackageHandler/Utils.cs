/*
 * Provides static helpers for building migration packages. They split lists into chunks, turn SPS
 * users and groups into SpoUser and SpoGroup models, build placeholder users, and convert times
 * through a numeric time zone table. Property bag strings are built by serializing an item's
 * SourceXml with an XmlSerializer cached per type, normalizing URLs inside it, and escaping the
 * result. HTML link rewriting parses the markup with HtmlAgilityPack and runs each href, anchor
 * text and img src through a resolver chosen by ECM type. Two static collections are shared across
 * threads: the serializer cache and the time zone table.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Talnelio.Common;
using Talnelio.Common.LinkResolver;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.SPOMigrationPackage.Models;
using System.Collections;
using Talnelio.Common.LongPath;
using HtmlAgilityPack;
using System.Text;

namespace Talnelio.DE2.SPS2003.SPOMigrationPackageHandler
{
    using System.Web;

    public static class Utils
    {
        #region Internal methods
        /// <summary>
        /// Pairs each element with its index and groups by index / chunkSize, keeping order.
        /// Example: [a,b,c,d,e] with chunkSize 2 gives keys 0,0,1,1,2, so the result is
        /// [[a,b],[c,d],[e]]. An empty list gives an empty outer list, and chunkSize 0 throws
        /// DivideByZeroException when ToList runs the query.
        /// </summary>
        public static List<List<T>> SplitListByChunk<T>(this List<T> flatList, int chunkSize)
        {
            return
                flatList.Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / chunkSize)
                .Select(x => x.Select(v => v.Value).ToList()).ToList();
        }

        /// <summary>
        /// Only SPUser instances convert; any other User gives null. The SpsId goes in the sixth
        /// argument and an empty string in the last.
        /// </summary>
        public static SpoUser AsSpoUser(this User user)
        {
            var spsUserObject = user as SPUser;
            if (spsUserObject == null) return null;

            return new SpoUser(spsUserObject.DisplayName, spsUserObject.Name, spsUserObject.IsGroup,
                spsUserObject.IsSiteCollectionAdmin, spsUserObject.IsDeleted, spsUserObject.SpsId, ""
            );
        }

        /// <summary>
        /// Users that do not convert are dropped, so the result can be shorter than the input. A
        /// null sequence throws NullReferenceException in foreach.
        /// </summary>
        public static IEnumerable<SpoUser> AsSpoUsers(this IEnumerable<User> users)
        {
            List<SpoUser> retValue = new List<SpoUser>();
            foreach (User user in users)
            {
                var spoUser = user.AsSpoUser();
                if (spoUser != null)
                    retValue.Add(spoUser);
            }

            return retValue.ToArray();
        }


        /// <summary>
        /// Returns null for groups that are not SPGroup. The owner is passed as the index turned
        /// into a string, and the member list is null.
        /// </summary>
        public static SpoGroup AsSpoGroup(this Group group, Int32 spoOwnerIndex, Boolean isOwnerUser)
        {
            var spsGroupObject = group as SPGroup;

            if (spsGroupObject == null) return null;

            return new SpoGroup(spsGroupObject.SpsId, spsGroupObject.Name, spsGroupObject.Description,
                spoOwnerIndex.ToString(), isOwnerUser,
                null);
        }
        /// <summary>
        /// Walks the group's members and converts those that are User. Unlike AsSpoUsers, a null
        /// from AsSpoUser is added as is. The owner is passed by its SpsId with the owner-is-user
        /// flag false.
        /// </summary>
        public static SpoGroup AsSpoGroup(this SPGroup group)
        {

            if (group == null) return null;

            List<SpoUser> lstSpoUsers = new List<SpoUser>();
            foreach (var sec in group)
            {
                if (sec is User)
                {
                    lstSpoUsers.Add(((User)sec).AsSpoUser());
                }
            }

            return new SpoGroup(group.SpsId, group.Name, group.Description,
                 group.Owner.SpsId, false,
                lstSpoUsers);


        }

        public static SpoUser CreatedDummyUser(String value, String domain, String dummyCode)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            var userName = @"i:0#.f|membership|" + value +
                           "@" + domain + ".onmicrosoft.com";
            var spsId = Convert.ToBase64String(Encoding.UTF8.GetBytes(value + dummyCode));
            return new SpoUser(value, userName, false, false, true, string.Empty, spsId);
        }


        /// <summary>
        /// Ids missing from timezoneIDNameMapping, such as 1 or 52, leave zoneid null, so the GMT
        /// Standard Time fallback applies. A value whose Kind is Unspecified is treated by
        /// ConvertTime as local time.
        /// </summary>
        public static DateTime ConvertToLocalTimeZone(UInt16 timezoneid, DateTime value)
        {
            string zoneid = string.Empty;
            timezoneIDNameMapping.TryGetValue(timezoneid, out zoneid);
            if (string.IsNullOrEmpty(zoneid))
            {
                zoneid = "GMT Standard Time";
            }
            // An id that is not a registered zone on the machine throws TimeZoneNotFoundException,
            // while trailing spaces in table names are ignored.
            TimeZoneInfo timezone = TimeZoneInfo.FindSystemTimeZoneById(zoneid.Trim());
            return TimeZoneInfo.ConvertTime(value, timezone);
        }

        /// <summary>
        /// Malformed XML throws from LoadXml, which sits outside the try. Inside it, a missing
        /// Field root or ID attribute is swallowed and gives an empty string.
        /// </summary>
        public static string GetFieldId(string fileIdXml)
        {
            string fieldId = string.Empty;
            XmlDocument guid = new XmlDocument();
            XmlNamespaceManager manager;
            char[] trimGuid = { '{', '}' };
            guid.LoadXml(fileIdXml);
            var xmlns = "http://schemas.microsoft.com/sharepoint/soap/";
            XmlAttribute attr = guid.DocumentElement.Attributes["xmlns"];

            try
            {
                // With the SharePoint SOAP namespace on the root, braces are trimmed: ID="{abc}"
                // gives "abc". Without that namespace, the ID is returned as written, braces
                // included.
                if (attr != null && string.Compare(attr.InnerText, xmlns) == 0)
                {
                    manager = new XmlNamespaceManager(guid.NameTable);
                    manager.AddNamespace("x", xmlns);
                    fieldId = guid.DocumentElement.SelectSingleNode("/x:Field", manager).Attributes["ID"].Value.ToString().Trim(trimGuid);
                }
                else
                {
                    fieldId = guid.DocumentElement.SelectSingleNode("/Field").Attributes["ID"].Value.ToString();
                }
            }
            catch { }
            return fieldId;
        }

        /// <summary>
        /// Keyed by assembly-qualified type name. XmlSerializer construction is costly, so each
        /// type's serializer is built once and reused.
        /// </summary>
        private static readonly ConcurrentDictionary<String, XmlSerializer> CacheXML = new ConcurrentDictionary<string, XmlSerializer>();

        public static string SerializeToXml(object o)
        {
            // A null object is serialized with the serializer for object.
            var type = o != null ? o.GetType() : typeof(object);
            var serializer = GetSerializer(type);

            using (var sw = new StringWriter())
            {
                serializer.Serialize(sw, o);
                return sw.ToString();
            }
        }

        /// <summary>
        /// Two threads can miss the cache at once and each build a serializer. TryAdd stores only
        /// the first, and both callers still get a working instance.
        /// </summary>
        private static XmlSerializer GetSerializer(Type type)
        {
            var typeKey = type.AssemblyQualifiedName;
            XmlSerializer retrivedFormatter;
            if (Utils.CacheXML.TryGetValue(typeKey, out retrivedFormatter))
                return retrivedFormatter;

            retrivedFormatter = new XmlSerializer(type);
            Utils.CacheXML.TryAdd(typeKey, retrivedFormatter);

            return retrivedFormatter;
        }

        /// <summary>
        /// SourceXml null gives an empty string. Otherwise the serialized XML goes through
        /// GetValidPropertyBagContent, and CR and LF become the literal two-character sequences \r
        /// and \n, so the value stays on one line.
        /// </summary>
        public static string GetPropertyBagValue(InfoItem sourceItem, bool isDataItem)
        {
            Dictionary<string, string> xmlExceptions = new Dictionary<string, string> { { "&amp;", "&" } };
            string value = string.Empty;
            if (sourceItem.SourceXml != null)
            {
                value = GetValidPropertyBagContent(Utils.SerializeToXml(sourceItem.SourceXml));
                value = value.Replace("\r", @"\r").Replace("\n", @"\n");

                foreach (var xmlChar in xmlExceptions)
                {
                    // Only &amp; is unescaped, so other entities such as &lt; remain encoded.
                    value = value.Replace(xmlChar.Key, xmlChar.Value);
                }

                //Check if propety Bag is Data item Property bag, add appropriate content
                if (isDataItem)
                {
                    // This runs after the &amp; step, so a still-encoded entity such as &lt;
                    // becomes &lt%3b.
                    value = value.Replace(";", "%3b");
                    // Example: "a;b" becomes "<TalnelioPropertyBagPropertyKey>:SW|a%3bb" followed
                    // by CRLF.
                    value = string.Format("{0}:SW|{1}\r\n", Constants.TalnelioPropertyBagPropertyKey, value);
                }
            }
            return value;
        }

        /// <summary>
        /// This function fixes all .NET flavored URLs in property bag xml to reqular URLs
        /// </summary>
        /// <param name="itemPropBagValue"></param>
        internal static string GetValidPropertyBagContent(string itemPropBagValue)
        {
            // Invalid XML throws from LoadXml. The root is expected to have a SourceInfoStoreType
            // child, and a missing one throws NullReferenceException.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(itemPropBagValue);
            if (doc.DocumentElement != null)
            {
                // For SPS stores the URLs are left alone, but the document is still returned
                // re-serialized through InnerXml.
                if (!doc.DocumentElement.SelectSingleNode("SourceInfoStoreType").InnerText.Contains("SPS"))
                {
                    XmlNode url = doc.DocumentElement.SelectSingleNode("Url");
                    if (url != null)
                    {

                        string itemUrl = url.InnerText;
                        // Example: "\\server\share\a.doc" becomes "//server/share/a.doc".
                        url.InnerText = itemUrl.Replace("\\", "/");
                    }


                    XmlNode urlForOpen = doc.DocumentElement.SelectSingleNode("UrlForOpen");
                    // UrlForOpen is only rewritten when a Url node also exists.
                    if (url != null && urlForOpen != null)
                    {

                        string openItemUrl = urlForOpen.InnerText;
                        urlForOpen.InnerText = openItemUrl.Replace("\\", "/");
                    }
                }

                return doc.InnerXml;
            }
            return itemPropBagValue;
        }

        /// <summary>
        /// Any failure, such as a missing file or denied access, returns 0, so a failure reads the
        /// same as an empty file.
        /// </summary>
        public static long GetBinaryFileSize(string fileHref)
        {
            // Check if source file href exists, if yes then get file length
            try
            {
                using (var stream = LongPathFile.Open(fileHref, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return stream.Length;
                }
            }
            catch { }
            return 0;
        }


        public static string GenerateAPIItemTargetURL(string siteurl, string listname, string uniqueID)
        {
            // Trailing slashes are trimmed from the site URL; list name and id are inserted
            // unencoded. Example: "S/", "L", "7" gives
            // "S/Lists/L/AllItems.aspx?FilterField1=UniqueId&FilterValue1=7".
            return string.Format("{0}/Lists/{1}/AllItems.aspx?FilterField1=UniqueId&FilterValue1={2}", siteurl.TrimEnd(new[] { '/' }), listname, uniqueID);
        }
        
        #region Link Resolver
        /// <summary>
        /// resolvedUrl starts as the source URL, so callers get the original on every false return.
        /// These cover an empty or null lookup and a logged exception. Otherwise the first
        /// registered entry is URL-decoded.
        /// </summary>
        public static bool TryGetMatchingTargetItemUrl(string sourceItemUrl, string sourceEcmType, out string resolvedUrl)
        {
            resolvedUrl = sourceItemUrl;
            string[] list;
            try
            {
                list = GetRegisteredItem(sourceItemUrl,sourceEcmType);
                if ((list == null || list.Length == 0))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.ERROR, "MigrationAPILinkResolver", "Couldn't retrieve matching target item with source url '{0}'. Source item url will be used instead.", sourceItemUrl, ex);
                return false;
            }
            resolvedUrl = UrlDecode(list[0]);
            return true;
        }

        public static string[] GetRegisteredItem(string sourceItem,string sourceEcmType)
        {           
            return LinkResolverServiceClient.GetRegisteredItem(new Talnelio.Common.SPS2007LinkResolverService.GetUrlRequest { SourceItemId = sourceItem, EcmType = sourceEcmType }, true);
        }

        public static string UrlDecode(string url)
        {
            // The pluses are first escaped to %2B so that decoding keeps them instead of turning
            // them into spaces. Example: "a+b%20c" becomes "a%2Bb%20c", then decodes to "a+b c". A
            // null url throws NullReferenceException.
            return HttpUtility.UrlDecode(url.Replace("+", Uri.HexEscape('+')));
        }

        /// <summary>
        /// Returns the original HTML with false on any parse error other than an unclosed tag, or
        /// on any exception outside the per-link handlers. unresovledLinks collects every URL the
        /// resolver could not match.
        /// </summary>
        public static bool TryFixHtml(string html, string sourceEcmType, out string resolvedHtml, out List<string> unresovledLinks)
        {
            var isFixed = true;
            unresovledLinks = new List<string>();
            var doc = new HtmlDocument();
            try
            {
                doc.LoadHtml(html);
                doc.OptionOutputOriginalCase = true;
                if (doc.ParseErrors != null && doc.ParseErrors.Count() > 0)
                {
                    foreach (HtmlParseError error in doc.ParseErrors)
                    {
                        if (error.Code != HtmlParseErrorCode.TagNotClosed)
                        {
                            resolvedHtml = html;
                            return false;
                        }
                    }
                }
                var linkResolver = LinkResolverFactory.GetLinkResolver(sourceEcmType);
                // SelectNodes returns null, not an empty collection, when nothing matches, which
                // is why each result is null-checked.
                HtmlNodeCollection anchorTags = doc.DocumentNode.SelectNodes("//a[@href]");
                if (anchorTags != null)
                {
                    foreach (HtmlNode link in anchorTags)
                    {
                        try
                        {
                            HtmlAttribute href = link.Attributes["href"];
                            string resolvedHref;
                            var isUrlResolved = linkResolver.TryGetMatchingTargetItemUrl(href.Value, out resolvedHref);
                            if (!isUrlResolved)
                                unresovledLinks.Add(href.Value);
                            // One unresolved link makes the whole result false, but the remaining
                            // links are still processed and rewritten.
                            isFixed &= isUrlResolved;
                            href.Value = resolvedHref; // match with same space handling that produced by user on target


                            // Anchor text is resolved too, because the visible text of a link is
                            // often the URL itself.
                            if (!string.IsNullOrEmpty(link.InnerText))
                            {
                                try
                                {
                                    string resolvedAnchorText;
                                    isUrlResolved = linkResolver.TryGetMatchingTargetItemUrl(link.InnerText, out resolvedAnchorText);
                                    if (!isUrlResolved && !unresovledLinks.Contains(link.InnerText))
                                        unresovledLinks.Add(link.InnerText);
                                    isFixed &= isUrlResolved;
                                    if (link.InnerText != resolvedAnchorText)
                                    {
                                        // Replacing inside InnerHtml keeps inner markup. For
                                        // example, "<b>url</b>" becomes "<b>new</b>". If the text
                                        // does not appear verbatim in the markup, such as when
                                        // entities are encoded, the inner HTML is replaced with
                                        // the plain resolved text.
                                        if (link.InnerHtml.Contains(link.InnerText))
                                            link.InnerHtml = link.InnerHtml.Replace(link.InnerText, resolvedAnchorText);
                                        else
                                            link.InnerHtml = resolvedAnchorText;
                                    }
                                }
                                catch { }
                            }
                        }
                        catch { }
                    }
                }
                HtmlNodeCollection imageTags = doc.DocumentNode.SelectNodes("//img[@src]");
                if (imageTags != null)
                {
                    foreach (HtmlNode link in imageTags)
                    {
                        try
                        {
                            HtmlAttribute src = link.Attributes["src"];
                            string resolvedSrc;
                            var isUrlResolved = linkResolver.TryGetMatchingTargetItemUrl(src.Value, out resolvedSrc);
                            // Image sources are only added to unresovledLinks if not already
                            // listed, so a URL used by both an anchor and an image is reported
                            // once.
                            if (!isUrlResolved && !unresovledLinks.Contains(src.Value))
                                unresovledLinks.Add(src.Value);
                            isFixed &= isUrlResolved;
                            src.Value = resolvedSrc;
                        }
                        catch { }
                    }
                }
                // With no anchors or images, nothing was changed. The input is returned as is,
                // which avoids the output differences that re-saving through HtmlAgilityPack can
                // introduce.
                if (imageTags == null && anchorTags == null)
                {
                    resolvedHtml = html;
                    return true;
                }
                StringBuilder sb = new StringBuilder();
                using (StringWriter sw = new StringWriter(sb))
                {
                    doc.Save(sw);
                }
                resolvedHtml = sb.ToString();
                return isFixed;
            }
            catch
            {
                resolvedHtml = html;
                return false;
            }
            finally
            {
                doc = null;
            }
        }
        #endregion

        #region property bag time zone mapping
        /// <summary>
        /// Maps the numeric time zone ids used by ConvertToLocalTimeZone to Windows zone names.
        /// Several names carry trailing spaces, which that method trims off. Ids without an entry
        /// fall back to GMT Standard Time.
        /// </summary>
        public static Dictionary<ushort, string> timezoneIDNameMapping = new Dictionary<ushort, string>
        {
            {2,"GMT Standard Time"},
            {3,"Romance Standard Time"},
            {4,"W. Europe Standard Time"},
            {5,"GTB Standard Time"},
            {6,"Central Europe Standard Time"},
            {7,"Belarus Standard Time"},
            {8,"E. South America Standard Time"},
            {9,"Atlantic Standard Time"},
            {10,"Eastern Standard Time"},
            {11,"Central Standard Time"},
            {12,"Mountain Standard Time"},
            {13,"Pacific Standard Time"},
            {14,"Alaskan Standard Time"},
            {15,"Hawaiian Standard Time"},
            {16,"UTC-11"},
            {17,"New Zealand Standard Time"},
            {18,"E. Australia Standard Time "},
            {19,"Cen. Australia Standard Time"},
            {20,"Tokyo Standard Time"},
            {21,"Singapore Standard Time"},
            {22,"SE Asia Standard Time"},
            {23,"India Standard Time"},
            {24,"Arabian Standard Time"},
            {25,"Iran Standard Time"},
            {26,"Arabic Standard Time"},
            {27,"Israel Standard Time"},
            {28,"Newfoundland Standard Time"},
            {29,"Azores Standard Time"},
            {30,"Mid-Atlantic Standard Time"},
            {31,"Morocco Standard Time"},
            {32,"Argentina Standard Time"},
            {33,"Venezuela Standard Time"},
            {34,"US Eastern Standard Time"},
            {35,"SA Pacific Standard Time"},
            {36,"Canada Central Standard Time"},
            {37,"Central Standard Time (Mexico)"},
            {38,"US Mountain Standard Time"},
            {39,"Dateline Standard Time"},
            {40,"Kamchatka Standard Time"},
            {41,"Magadan Standard Time"},
            {42,"Tasmania Standard Time"},
            {43,"West Pacific Standard Time"},
            {44,"AUS Central Standard Time"},
            {45,"China Standard Time"},
            {46,"N. Central Asia Standard Time"},
            {47,"Pakistan Standard Time"},
            {48,"Afghanistan Standard Time"},
            {49,"Egypt Standard Time"},
            {50,"South Africa Standard Time"},
            {51,"Russian Standard Time"},
            {53,"Cape Verde Standard Time"},
            {54,"Azerbaijan Standard Time "},
            {55,"Central America Standard Time"},
            {56,"E. Africa Standard Time"},
            {57,"Central European Standard Time"},
            {58,"Ekaterinburg Standard Time"},
            {59,"FLE Standard Time "},
            {60,"Greenland Standard Time"},
            {61,"Myanmar Standard Time "},
            {62,"Nepal Standard Time"},
            {63,"North Asia East Standard Time"},
            {64,"North Asia Standard Time"},
            {65,"Pacific SA Standard Time"},
            {66,"Sri Lanka Standard Time"},
            {67,"Tonga Standard Time"},
            {68,"Vladivostok Standard Time"},
            {69,"W. Central Africa Standard Time"},
            {70,"Yakutsk Standard Time "},
            {71,"Central Asia Standard Time"},
            {72,"Korea Standard Time"},
            {73,"W. Australia Standard Time"},
            {74,"Arab Standard Time"},
            {75,"Taipei Standard Time"},
            {76,"AUS Eastern Standard Time"},
            {77,"Mountain Standard Time (Mexico)"},
            {78,"Pacific Standard Time (Mexico)"},
            {79,"Jordan Standard Time"},
            {80,"Middle East Standard Time"},
            {81,"SA Western Standard Time"},
            {82,"Georgian Standard Time"},
            {83,"Namibia Standard Time"},
            {84,"Caucasus Standard Time"}
        };
        #endregion
        #endregion
    }
}
