/*
 * Picks a page text layout from the zones its web parts sit in, then sorts those parts into the
 * layout's left, center, right, header and footer collections and later has the layout build its
 * content. GetTextLayout must run first. It scans each SharePoint web part's ZoneID to choose a
 * TextLayoutType, creates the matching layout object, fills it through PopulateWebParts, and
 * stores the source map, page URL and existing content. GenerateLayoutContent then passes that
 * stored state to the layout and returns the content it built. Dispose releases the layout and
 * empties both web part maps.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common.SPS2003Handler;
using WebPart = System.Web.UI.WebControls.WebParts.WebPart;
using SPWebPart = Microsoft.SharePoint.WebPartPages.WebPart;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    public class TextLayoutGenerator: LayoutGeneratorBase, IDisposable
    {
        /// <summary>
        /// Layout created by the last GetTextLayout call. GenerateLayoutContent and Dispose act on
        /// it, and it stays null until that first call.
        /// </summary>
        private TextLayoutBase pageLayout;
        /// <summary>
        /// Web parts to place, each with a flag that is copied unchanged into whichever layout
        /// collection receives the part. The constructor stores the caller's dictionary itself, so
        /// Dispose empties the caller's instance.
        /// </summary>
        private Dictionary<WebPart, bool> allWebParts;
        /// <summary>
        /// Source map, stored by reference in GetTextLayout and handed to the layout only when
        /// GenerateLayoutContent runs.
        /// </summary>
        private Dictionary<WebPart, TzSPWebPart> targetToSourceWebParts;
        private string pageUrl;
        private string existingContent;

        public TextLayoutGenerator(Dictionary<WebPart, bool> allWebParts)
        {
            this.allWebParts = allWebParts;            
        }

        /// <summary>
        /// Chooses the layout type from the zones of allWebParts, creates the matching layout on
        /// the given web part manager and distributes the parts into it. The returned object is
        /// also kept in pageLayout for GenerateLayoutContent. Calling again replaces the stored
        /// layout without disposing the earlier one.
        /// </summary>
        public TextLayoutBase GetTextLayout(SPLimitedWebPartManager limitedWebPartManager, Dictionary<WebPart, TzSPWebPart> targetToSourceWebParts, string pageUrl, string existingContent)
        {
            LogHelper.LogInfo("Getting text layout", new object[0]);

            TextLayoutType textLayoutType = GetTextLayoutType();

            switch (textLayoutType)
            {
                case (TextLayoutType.OneColumn):
                    pageLayout = new OneColumnTextLayout(limitedWebPartManager);
                    break;
                case (TextLayoutType.OneColumnWithSideBar):
                    pageLayout = new OneColumnWithSideBar(limitedWebPartManager);
                    break;
                case(TextLayoutType.TwoColumn):
                    pageLayout = new TwoColumnTextLayout(limitedWebPartManager);
                    break;
                case (TextLayoutType.TwoColumnWithHeader):
                    pageLayout = new TwoColumnWithHeader(limitedWebPartManager);
                    break;
                case (TextLayoutType.TwoColumnWithHeaderNFooter):
                    pageLayout = new TwoColumnsWithHeaderNFooter(limitedWebPartManager);
                    break;
                case (TextLayoutType.ThreeColumn):
                    pageLayout = new ThreeColumnTextLayout(limitedWebPartManager);
                    break;
                case (TextLayoutType.ThreeColumnWithHeader):
                    pageLayout = new ThreeColumnsWithHeader(limitedWebPartManager);
                    break;
                case (TextLayoutType.ThreeColumnWithHeaderNFooter):
                    pageLayout = new ThreeColumnsWithHeaderNFooter(limitedWebPartManager);
                    break;
                // Any enum value not listed above falls back to a single column.
                default:
                    pageLayout = new OneColumnTextLayout(limitedWebPartManager);
                    break;
            }

            LogHelper.LogInfo("PAGE LAYOUT = {0}", new object[] { textLayoutType });

            // PopulateWebParts reads only pageLayout and allWebParts. The content, source map and
            // URL stored around it are read later, by GenerateLayoutContent.
            this.existingContent = existingContent;
            PopulateWebParts();
            this.targetToSourceWebParts = targetToSourceWebParts;
            this.pageUrl = pageUrl;

            return pageLayout;
        }

        /// <summary>
        /// Sets one flag per zone region found among the SharePoint web parts, then turns the
        /// combination of flags into a layout type. Only whether a region is present matters, not
        /// how many parts it holds.
        /// </summary>
        private TextLayoutType GetTextLayoutType()
        {
            bool hasLeftWebParts = false, 
                hasHeaderWebParts = false, 
                hasCenterWebParts = false, 
                hasRightWebParts = false, 
                hasFooter = false;

            foreach (WebPart webPart in allWebParts.Keys)
            {
                // Parts that are not SharePoint web parts set no flag, so they never influence the
                // chosen layout.
                SPWebPart spWebPart = webPart as SPWebPart;

                if(spWebPart == null)
                    continue;

                string webPartZoneId = spWebPart.ZoneID;

                // Every ZoneID starting with ctl00_g_ passes this first test, so such parts count
                // as left. The later tests therefore decide only for IDs that failed it, by their
                // specific uctl00 prefix.
                if(webPartZoneId.StartsWith("ctl00_g_", StringComparison.CurrentCultureIgnoreCase) ||
                    webPartZoneId.StartsWith("uctl00$TLC$ctl00", StringComparison.CurrentCultureIgnoreCase))                    
                {
                    hasLeftWebParts = true;
                    continue;
                }

                if(webPartZoneId.StartsWith("ctl00_g_", StringComparison.CurrentCultureIgnoreCase) ||
                    webPartZoneId.StartsWith("uctl00$LRC$ctl00", StringComparison.CurrentCultureIgnoreCase))                    
                {
                    hasRightWebParts = true;
                    continue;
                }

                if(webPartZoneId.StartsWith("ctl00_g_", StringComparison.CurrentCultureIgnoreCase) ||
                    webPartZoneId.StartsWith("uctl00$LCZ$ctl00", StringComparison.CurrentCultureIgnoreCase)) 
                {
                    hasHeaderWebParts = true;
                    continue;
                }

                if(webPartZoneId.StartsWith("ctl00_g_", StringComparison.CurrentCultureIgnoreCase) ||
                    webPartZoneId.StartsWith("uctl00$BDZ$ctl00", StringComparison.CurrentCultureIgnoreCase))
                {
                    hasFooter = true;
                    continue;
                }

                if(webPartZoneId.StartsWith("ctl00_g_", StringComparison.CurrentCultureIgnoreCase) ||
                    webPartZoneId.StartsWith("uctl00$TRZ$ctl00", StringComparison.CurrentCultureIgnoreCase))
                {
                    hasCenterWebParts = true;
                    continue;
                }

                // A zone matching none of the prefixes is treated as left and logged, so an
                // unknown zone alone yields OneColumn.
                hasLeftWebParts = true;
                LogHelper.LogInfo(string.Format("Not sure where to put webpart with ZoneID {0}, placing it to the left", webPartZoneId), new object[0]);
            }

            // This default survives only when no left or right part exists but a header or footer
            // part does. Example: header parts alone give OneColumnWithSideBar.
            TextLayoutType result = TextLayoutType.OneColumnWithSideBar;

            // Traced cases: left only gives OneColumn, and header or footer do not change it.
            // Right only gives OneColumnWithSideBar. Right plus header gives TwoColumnWithHeader,
            // and adding a footer gives TwoColumnWithHeaderNFooter. Left, right and center
            // together give ThreeColumn, then ThreeColumnWithHeader with a header, then
            // ThreeColumnWithHeaderNFooter with a footer as well. Center with no left or right
            // part, and no header or footer, falls to the else branch and gives OneColumn.
            if(hasLeftWebParts || hasRightWebParts)
            {
                result = TextLayoutType.OneColumn;
                if(hasRightWebParts)
                {
                    result = TextLayoutType.OneColumnWithSideBar;
                    if(hasCenterWebParts && hasLeftWebParts)
                        result = TextLayoutType.ThreeColumn;
                }
                if (hasHeaderWebParts && result == TextLayoutType.OneColumnWithSideBar)
                    result = TextLayoutType.TwoColumnWithHeader;
                if(hasHeaderWebParts && result == TextLayoutType.ThreeColumn)
                    result = TextLayoutType.ThreeColumnWithHeader;
                // A footer only upgrades a layout that already has a header, so right plus footer
                // without a header stays OneColumnWithSideBar.
                if(hasFooter && result == TextLayoutType.TwoColumnWithHeader)
                    result = TextLayoutType.TwoColumnWithHeaderNFooter;
                if(hasFooter && result == TextLayoutType.ThreeColumnWithHeader)
                    result = TextLayoutType.ThreeColumnWithHeaderNFooter;
            }
            else if (!hasHeaderWebParts && !hasFooter)
                result = TextLayoutType.OneColumn;

            return result;
        }

        /// <summary>
        /// Gives the layout five new empty collections, then calls the one distribution method that
        /// matches the layout's runtime type.
        /// </summary>
        private void PopulateWebParts()
        {
            // With a null or empty set the layout's collections are left as the layout created
            // them, not replaced.
            if (allWebParts == null)
                return;

            if (allWebParts.Count == 0)
                return;


            pageLayout.LeftWebParts = new Dictionary<WebPart, bool>();
            pageLayout.CenterWebParts = new Dictionary<WebPart, bool>();
            pageLayout.RightWebParts = new Dictionary<WebPart, bool>();
            pageLayout.FooterWebParts = new Dictionary<WebPart, bool>();
            pageLayout.HeaderWebParts = new Dictionary<WebPart, bool>();

            // An is test also matches derived types, so the first test that passes decides which
            // method runs. Reordering these checks can change where parts end up.
            if (pageLayout is OneColumnTextLayout)
            {
                AddWebPartsToOneColLayout();
                return;
            }
            if (pageLayout is OneColumnWithSideBar)
            {
                AddWebPartsToOneColWSideBarLayout();
                return;
            }
            if (pageLayout is TwoColumnsWithHeaderNFooter)
            {
                AddWebPartsToTwoColWHeaderNFooterLayout();
                return;
            }
            if(pageLayout is TwoColumnWithHeader)
            {
                AddWebPartsToTwoColWHeaderLayout();
                return;
            }
            if(pageLayout is ThreeColumnsWithHeaderNFooter)
            {
                AddWebPartsToThreeColWHeaderNFooterLayout();
                return;
            }
            if(pageLayout is ThreeColumnsWithHeader)
            {
                AddWebPartsToThreeColWHeaderLayout();
                return;
            }

            if (pageLayout is ThreeColumnTextLayout)
            {
                AddWebPartsToThreeColLayout();
                return;
            }
        }

        /// <summary>
        /// Every part goes to the header collection, including non-SharePoint parts, because no
        /// zone is read here. Keys come from a dictionary, so Add never meets a duplicate within
        /// one pass.
        /// </summary>
        private void AddWebPartsToOneColLayout()
        {
            foreach (var curWebPart in allWebParts)
            {
                pageLayout.HeaderWebParts.Add(curWebPart.Key, curWebPart.Value);
            }
        }
        /// <summary>
        /// TLC zones go left and LRC zones go right. Every other SharePoint part, including header,
        /// footer and center zones, goes left. Non-SharePoint parts are dropped.
        /// </summary>
        private void AddWebPartsToOneColWSideBarLayout()
        {
            foreach (var curWebPart in allWebParts)
            {
                WebPart webPart = curWebPart.Key as SPWebPart;
                if(webPart == null)
                    continue;

                string zoneId = ((SPWebPart)webPart).ZoneID;
                // The ctl00_g_ prefix is not tested here, so such parts land left through the
                // fallback below.
                if (zoneId.StartsWith("uctl00$TLC$ctl00", StringComparison.CurrentCultureIgnoreCase))
                {
                    pageLayout.LeftWebParts.Add(curWebPart.Key, curWebPart.Value);
                    continue;
                }
                if (zoneId.StartsWith("uctl00$LRC$ctl00", StringComparison.CurrentCultureIgnoreCase))
                {
                    pageLayout.RightWebParts.Add(curWebPart.Key, curWebPart.Value);
                    continue;
                }

                pageLayout.LeftWebParts.Add(curWebPart.Key, curWebPart.Value);
            }
        }
        /// <summary>
        /// Each SharePoint part ends up in exactly one of the left, right or header collections.
        /// Center and footer stay empty even when TRZ or BDZ zones are present, because those parts
        /// fall through to left.
        /// </summary>
        private void AddWebPartsToTwoColWHeaderLayout()
        {
            foreach (var curWebPart in allWebParts)
            {
                WebPart webPart = curWebPart.Key as SPWebPart;
                if(webPart == null)
                    continue;

                string zoneId = ((SPWebPart)webPart).ZoneID;
                // A ctl00_g_ zone satisfies this test first, so it goes left, matching how
                // GetTextLayoutType counted it.
                if (zoneId.StartsWith("uctl00$TLC$ctl00", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("ctl00_g_", StringComparison.CurrentCultureIgnoreCase))
                {
                    pageLayout.LeftWebParts.Add(curWebPart.Key, curWebPart.Value);
                    continue;
                }
                if (zoneId.StartsWith("uctl00$LRC$ctl00", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("ctl00_g_", StringComparison.CurrentCultureIgnoreCase))
                {
                    pageLayout.RightWebParts.Add(curWebPart.Key, curWebPart.Value);
                    continue;
                }
                if (zoneId.StartsWith("uctl00$LCZ$ctl00", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("ctl00_g_", StringComparison.CurrentCultureIgnoreCase))
                {
                    pageLayout.HeaderWebParts.Add(curWebPart.Key, curWebPart.Value);
                    continue;
                }
                pageLayout.LeftWebParts.Add(curWebPart.Key, curWebPart.Value);
            }
        }
        /// <summary>
        /// Matches left, right and header in the same order as the header-only layout. BDZ zones
        /// and every unmatched zone, including TRZ, go to the footer instead of the left.
        /// </summary>
        private void AddWebPartsToTwoColWHeaderNFooterLayout()
        {
            foreach (var curWebPart in allWebParts)
            {
                WebPart webPart = curWebPart.Key as SPWebPart;
                if(webPart == null)
                    continue;

                string zoneId = ((SPWebPart)webPart).ZoneID;
                if (zoneId.StartsWith("uctl00$TLC$ctl00", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("ctl00_g_", StringComparison.CurrentCultureIgnoreCase))
                {
                    pageLayout.LeftWebParts.Add(curWebPart.Key, curWebPart.Value);
                    continue;
                }
                if (zoneId.StartsWith("uctl00$LRC$ctl00", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("ctl00_g_", StringComparison.CurrentCultureIgnoreCase))
                {
                    pageLayout.RightWebParts.Add(curWebPart.Key, curWebPart.Value);
                    continue;
                }
                if(zoneId.StartsWith("uctl00$LCZ$ctl00", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("ctl00_g_", StringComparison.CurrentCultureIgnoreCase))
                {
                    pageLayout.HeaderWebParts.Add(curWebPart.Key, curWebPart.Value);
                    continue;
                }
                if(zoneId.StartsWith("uctl00$BDZ$ctl00", StringComparison.CurrentCultureIgnoreCase))
                {
                    pageLayout.FooterWebParts.Add(curWebPart.Key, curWebPart.Value);
                    continue;
                }
                pageLayout.FooterWebParts.Add(curWebPart.Key, curWebPart.Value);
            }
        }
        /// <summary>
        /// TLC, LRC and LCZ are checked by their own prefix only. Both TRZ and ctl00_g_ zones go to
        /// the center, and anything else, including BDZ, goes left.
        /// </summary>
        private void AddWebPartsToThreeColWHeaderLayout()
        {
            foreach (var curWebPart in allWebParts)
            {
                WebPart webPart = curWebPart.Key as SPWebPart;
                if(webPart == null)
                    continue;

                string zoneId = ((SPWebPart)webPart).ZoneID;
                if (zoneId.StartsWith("uctl00$TLC$ctl00", StringComparison.CurrentCultureIgnoreCase))
                {
                    pageLayout.LeftWebParts.Add(curWebPart.Key, curWebPart.Value);
                    continue;
                }
                if (zoneId.StartsWith("uctl00$LRC$ctl00", StringComparison.CurrentCultureIgnoreCase))
                {
                    pageLayout.RightWebParts.Add(curWebPart.Key, curWebPart.Value);
                    continue;
                }
                if (zoneId.StartsWith("uctl00$LCZ$ctl00", StringComparison.CurrentCultureIgnoreCase))
                {
                    pageLayout.HeaderWebParts.Add(curWebPart.Key, curWebPart.Value);
                    continue;
                }
                if (zoneId.StartsWith("uctl00$TRZ$ctl00", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("ctl00_g_", StringComparison.CurrentCultureIgnoreCase))
                {
                    pageLayout.CenterWebParts.Add(curWebPart.Key, curWebPart.Value);
                    continue;
                }
                pageLayout.LeftWebParts.Add(curWebPart.Key, curWebPart.Value);
            }
        }
        /// <summary>
        /// Same routing as the three-column header layout, except that BDZ zones and every
        /// unmatched zone go to the footer, so no part falls back to the left.
        /// </summary>
        private void AddWebPartsToThreeColWHeaderNFooterLayout()
        {
            foreach (var curWebPart in allWebParts)
            {
                WebPart webPart = curWebPart.Key as SPWebPart;
                if(webPart == null)
                    continue;

                string zoneId = ((SPWebPart)webPart).ZoneID;
                if (zoneId.StartsWith("uctl00$TLC$ctl00", StringComparison.CurrentCultureIgnoreCase))
                {
                    pageLayout.LeftWebParts.Add(curWebPart.Key, curWebPart.Value);
                    continue;
                }
                if (zoneId.StartsWith("uctl00$LRC$ctl00", StringComparison.CurrentCultureIgnoreCase))
                {
                    pageLayout.RightWebParts.Add(curWebPart.Key, curWebPart.Value);
                    continue;
                }
                if (zoneId.StartsWith("uctl00$LCZ$ctl00", StringComparison.CurrentCultureIgnoreCase))
                {
                    pageLayout.HeaderWebParts.Add(curWebPart.Key, curWebPart.Value);
                    continue;
                }

                // BDZ is tested before the center check, but the two prefixes differ, so the order
                // only matters against the final footer fallback.
                if(zoneId.StartsWith("uctl00$BDZ$ctl00", StringComparison.CurrentCultureIgnoreCase))
                {
                    pageLayout.FooterWebParts.Add(curWebPart.Key, curWebPart.Value);
                    continue;
                }
                if (zoneId.StartsWith("uctl00$TRZ$ctl00", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("ctl00_g_", StringComparison.CurrentCultureIgnoreCase))
                {
                    pageLayout.CenterWebParts.Add(curWebPart.Key, curWebPart.Value);
                    continue;
                }

                pageLayout.FooterWebParts.Add(curWebPart.Key, curWebPart.Value);
            }
        }

        /// <summary>
        /// Only left, right and center are filled. LCZ, BDZ and unknown zones fall back to the
        /// left, so the header and footer collections stay empty.
        /// </summary>
        private void AddWebPartsToThreeColLayout()
        {
            foreach (var curWebPart in allWebParts)
            {
                WebPart webPart = curWebPart.Key as SPWebPart;
                if(webPart == null)
                    continue;

                string zoneId = ((SPWebPart)webPart).ZoneID;
                if (zoneId.StartsWith("uctl00$TLC$ctl00", StringComparison.CurrentCultureIgnoreCase))
                {
                    pageLayout.LeftWebParts.Add(curWebPart.Key, curWebPart.Value);
                    continue;
                }
                if (zoneId.StartsWith("uctl00$LRC$ctl00", StringComparison.CurrentCultureIgnoreCase))
                {
                    pageLayout.RightWebParts.Add(curWebPart.Key, curWebPart.Value);
                    continue;
                }
                if (zoneId.StartsWith("uctl00$TRZ$ctl00", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("ctl00_g_", StringComparison.CurrentCultureIgnoreCase))
                {
                    pageLayout.CenterWebParts.Add(curWebPart.Key, curWebPart.Value);
                    continue;
                }
                pageLayout.LeftWebParts.Add(curWebPart.Key, curWebPart.Value);
            }
        }

        /// <summary>
        /// Requires a prior GetTextLayout call, because pageLayout and the stored map, URL and
        /// content come from it. The three layout calls run in this fixed order, and the flags and
        /// column size go to FinishCreateContent unchanged. The returned builder is the layout's
        /// own Content, not a copy made here.
        /// </summary>
        public StringBuilder GenerateLayoutContent(bool existHeader, bool existFooter, int colSize)
        {
            pageLayout.InitWebParts(targetToSourceWebParts, pageUrl, existingContent);
            pageLayout.StartCreateContent();
            pageLayout.FinishCreateContent(existHeader, existFooter, colSize);
            return pageLayout.Content;
        }

        /// <summary>
        /// Each member is null-checked, so calling before GetTextLayout or calling twice does
        /// nothing extra. Both maps are cleared in place, which also empties the dictionaries the
        /// caller passed in, because they were stored by reference.
        /// </summary>
        public void Dispose()
        {
            if(pageLayout != null)
                pageLayout.Dispose();
            if(allWebParts != null)
            {
                allWebParts.Clear();
                allWebParts = null;
            }
            if(targetToSourceWebParts != null)
            {
                targetToSourceWebParts.Clear();
                targetToSourceWebParts = null;
            }
        }
    }
}
