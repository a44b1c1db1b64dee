/*
 * Holds a page file and its web, and works out the page's zone names on demand. Zones come from
 * the page's "PageLayouts" property. When that gives none, the page's "ZoneList inherits zones"
 * property names another file, looked up in the site's root web, and that file's zones are used
 * instead. The list is built on the first read of Zones and then cached, so later changes to the
 * file properties are not seen. Disposing releases the web through DeployerHelpers and drops both
 * references.
 */
using System;
using Microsoft.SharePoint;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    public class PageContext : IContext, IDisposable
    {
        private SPWeb _web;
        private SPFile _page;
        private System.Collections.Generic.List<string> _zones;

        public PageContext(SPFile pageFile, SPWeb web)
        {
            _page = pageFile;
            _web = web;
        }

        public SPWeb Web
        {
            get { return _web; }
        }

        public SPFile Page
        {
            get { return _page; }
        }

        public System.Collections.Generic.List<string> Zones
        {
            get
            {
                if (null == _zones)
                {
                    _zones = new System.Collections.Generic.List<string>(
                        Get(_page));

                    // Inheritance is used only when the page's own list is empty, so a page with
                    // its own zones never merges in inherited ones.
                    if (0 == _zones.Count)
                    {
                        string inheritFile = GetInheritKey(_page);
                        if (!string.IsNullOrEmpty(inheritFile))
                        {
                            SPWeb web = Web;
                            // The inherited file is always resolved against the root web; a subweb
                            // is replaced by web.Site.RootWeb before the lookup.
                            if (!web.IsRootWeb)
                            {
                                web = web.Site.RootWeb;
                            }
                            SPFile file = web.GetFile(inheritFile);
                            _zones.AddRange(Get(file));
                        }
                    }
                }

                return _zones;
            }
        }

        private static System.Collections.Generic.IEnumerable<string> Get(SPFile file)
        {
            if (file.Properties != null && file.Properties.ContainsKey("PageLayouts"))
            {
                string prop = file.Properties["PageLayouts"] as string;
                if (!string.IsNullOrEmpty(prop))
                {
                    // The property is split on the StringSplits.Space separators, and empty
                    // entries from doubled separators are dropped.
                    return prop.Split(Talnelio.Common.StringSplits.Space,
                        StringSplitOptions.RemoveEmptyEntries);
                }
            }
            // A missing or empty property yields an empty sequence rather than null, so the caller
            // can pass it straight to the List constructor or AddRange.
            return Talnelio.Common.Collection.EmptyArray<string>.Instance;
        }

        private static string GetInheritKey(SPFile file)
        {
            if (file.Properties.ContainsKey("ZoneList inherits zones"))
            {
                string prop = file.Properties["ZoneList inherits zones"] as string;
                if (!string.IsNullOrEmpty(prop))
                {
                    // Only the first entry after splitting on StringSplits.Comma is kept. The
                    // empty string returned below tells Zones there is no inheritance.
                    return prop.Split(Talnelio.Common.StringSplits.Comma)[0];
                }
            }

            return string.Empty;
        }



        #region IDisposable Members

        public void Dispose()
        {
            // Errors while releasing the web are swallowed, so Dispose never throws, and in that
            // case the fields are left set.
            try
            {
                DeployerHelpers.DisposeWeb(_web);
                _web = null;
                _page = null;
            }
            catch { }
        }

        #endregion
    }


}
