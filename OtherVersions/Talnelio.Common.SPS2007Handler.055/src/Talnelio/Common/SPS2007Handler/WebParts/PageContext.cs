/*
 * Pairs a page file with its web and works out the page's web part zones on first request. Zone
 * names come from a space-separated zones property on the page. When the page has none, the page's
 * master page file is looked up in the site collection's root web and its zone property is used
 * instead. The result is cached in a list that later reads return unchanged. Dispose releases the
 * web through SharePointUtils, so the context acts as owner of the web it was given.
 */
using System;
using System.Collections.Generic;

using Microsoft.SharePoint;

using Talnelio.Common;
using Talnelio.Common.Collection;
using Talnelio.Common.SPS2007Handler.WebParts;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    public class PageContext: IContext
    {
        public PageContext(SPFile pageFile, SPWeb web)
        {
            _PageFile = pageFile;
            _Web = web;
        }

        SPWeb _Web;
        public SPWeb Web { get { return _Web; } }
        SPFile _PageFile;
        public SPFile Page { get { return _PageFile; } }


        List<string> _Zones;
        /// <summary>
        /// The list is built once and the same instance is returned afterwards, so changes a caller
        /// makes to it are seen by every later reader. An empty result is cached too and never
        /// rebuilt.
        /// </summary>
        public List<string> Zones
        {
            get
            {
                if (_Zones == null)
                {
                    _Zones = new List<string>(ExtractZonesFromFile(_PageFile));
                    if (_Zones.Count == 0)
                    {
                        var masterpage = GetMasterPage(_PageFile);
                        if (!string.IsNullOrEmpty(masterpage))
                        {
                            var web = Web;
                            // The master page path is resolved against the site collection's root
                            // web, not the page's own web.
                            if (!web.IsRootWeb)
                                web = web.Site.RootWeb;
                            var file = web.GetFile(masterpage);
                            _Zones.AddRange(ExtractZonesFromFile(file));
                        }
                    }
                }
                return _Zones;
            }
        }

        /// <summary>
        /// Any missing, non-string or blank zones property gives an empty sequence.
        /// RemoveEmptyEntries drops empty pieces, so runs of separators add no blank zone names.
        /// </summary>
        static IEnumerable<string> ExtractZonesFromFile(SPFile file)
        {
            if (file.Properties != null && file.Properties.ContainsKey(PropertyKeys.zones))
            {
                string s = file.Properties[PropertyKeys.zones] as string;
                if (!string.IsNullOrEmpty(s))
                {
                    return s.Split(StringSplits.Space, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            return EmptyArray<string>.Instance;
        }
        /// <summary>
        /// Only the text before the first comma of the master page property is kept. An empty
        /// string means no master page, which makes the Zones getter skip the fallback.
        /// </summary>
        static string GetMasterPage(SPFile file)
        {
            if (file.Properties.ContainsKey(PropertyKeys.MasterPageUrl))
            {
                string s = file.Properties[PropertyKeys.MasterPageUrl] as string;
                if (!string.IsNullOrEmpty(s))
                {
                    return s.Split(new char[] { ',' })[0];
                }
            }
            return string.Empty;
        }

        #region IDisposable Members

        /// <summary>
        /// Any exception while releasing the web is swallowed. The fields are cleared only if
        /// DisposeWeb returns normally.
        /// </summary>
        public void Dispose()
        {
            try
            {
                SharePointUtils.DisposeWeb(_Web);
                _Web = null;
                _PageFile = null;
            }
            catch { }
        }

        #endregion
    }
}
