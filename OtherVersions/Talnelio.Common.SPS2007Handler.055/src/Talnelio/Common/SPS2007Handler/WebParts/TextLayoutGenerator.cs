/*
 * Chooses a page text layout from the zone IDs of a set of web parts, builds the matching layout
 * object, and sorts each part into its header, left, center, right or footer collection.
 * GetTextLayout drives this. GetTextLayoutType scans the zone prefixes to pick a TextLayoutType, a
 * switch creates the layout object over the given SPLimitedWebPartManager, and SortWPByLayout runs
 * the Fill method that matches that object's type. GetTextLayout also stores the source map, page
 * URL and existing content, and GenerateLayoutContent later hands these to the layout object, so
 * GetTextLayout must run first. Dispose releases the layout object and empties both dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls.WebParts;
using Talnelio.Common.SPS2003Handler;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using System.Text;
using WebPart = System.Web.UI.WebControls.WebParts.WebPart;
using SPWebPart = Microsoft.SharePoint.WebPartPages.WebPart;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    /// <summary>
    /// Keeps the web part set across calls, and each GetTextLayout call replaces the layout object
    /// and the stored page data.
    /// </summary>
    public class TextLayoutGenerator : LayoutGeneratorBase, IDisposable
    {
        /// <summary>
        /// Chosen by GetTextLayout, filled by SortWPByLayout, used by GenerateLayoutContent and
        /// disposed by Dispose.
        /// </summary>
        private TextLayoutBase layouter;
        /// <summary>
        /// Holds the parts to place, supplied by the constructor. The bool paired with each part is
        /// copied unchanged into whichever layout collection the part lands in. Dispose clears this
        /// same dictionary instance, so the caller's reference is emptied too.
        /// </summary>
        private Dictionary<WebPart, bool> allWebParts;
        /// <summary>
        /// Set by GetTextLayout and only passed on to the layout object in GenerateLayoutContent.
        /// Dispose clears it, which also empties the caller's dictionary because the reference is
        /// shared.
        /// </summary>
        private Dictionary<WebPart, TzSPWebPart> targetToSourceWebParts;
        /// <summary>
        /// The page URL and existing content are held between GetTextLayout and
        /// GenerateLayoutContent and passed unchanged to InitWebParts.
        /// </summary>
        private string pageUrl;
        private string existingContent;

        public TextLayoutGenerator(Dictionary<WebPart, bool> allWebParts)
        {
            this.allWebParts = allWebParts;
        }

        /// <summary>
        /// Returns the layout object that GenerateLayoutContent later uses. Its part collections
        /// are already filled on return unless allWebParts is null or empty.
        /// </summary>
        public TextLayoutBase GetTextLayout(SPLimitedWebPartManager limitedWebPartManager, Dictionary<WebPart, TzSPWebPart> targetToSourceWebParts, string pageUrl, string existingContent)
        {
            LogHelper.WriteInfoLog(StringResolver.GetString(75624), new object[0]);
            // The layout type depends only on the zone IDs in allWebParts, not on any of this
            // method's arguments.
            TextLayoutType type = this.GetTextLayoutType();

            this.targetToSourceWebParts = targetToSourceWebParts;
            this.pageUrl = pageUrl;
            this.existingContent = existingContent;

            switch (type)
            {
                case TextLayoutType.OneColumn:
                    layouter = new OneColumnTextLayout(limitedWebPartManager);
                    break;
                case TextLayoutType.OneColumnWithSideBar:
                    layouter = new OneColumnWithSideBar(limitedWebPartManager);
                    break;
                case TextLayoutType.TwoColumn:
                    layouter = new TwoColumnTextLayout(limitedWebPartManager);
                    break;
                case TextLayoutType.TwoColumnWithHeader:
                    layouter = new TwoColumnWithHeader(limitedWebPartManager);
                    break;
                case TextLayoutType.TwoColumnWithHeaderNFooter:
                    layouter = new TwoColumnsWithHeaderNFooter(limitedWebPartManager);
                    break;
                case TextLayoutType.ThreeColumn:
                    layouter = new ThreeColumnTextLayout(limitedWebPartManager);
                    break;
                case TextLayoutType.ThreeColumnWithHeader:
                    layouter = new ThreeColumnsWithHeader(limitedWebPartManager);
                    break;
                case TextLayoutType.ThreeColumnWithHeaderNFooter:
                    layouter = new ThreeColumnsWithHeaderNFooter(limitedWebPartManager);
                    break;
                // Any enum value without its own case falls back to the one-column layout.
                default: layouter = new OneColumnTextLayout(limitedWebPartManager);
                    break;
            }
            LogHelper.WriteInfoLog(StringResolver.GetString(75701), new object[] { type });
            
            // Must follow the switch, because SortWPByLayout picks its Fill method from the
            // runtime type of layouter.
            this.SortWPByLayout();

            return layouter;
        }

        /// <summary>
        /// Reduces the zone IDs to five flags and maps the flag combination to a layout. Example:
        /// zones Left1, Right1 and Header1 set left, right and header; the else branch gives
        /// OneColumn, then right gives OneColumnWithSideBar, then header gives TwoColumnWithHeader.
        /// </summary>
        private TextLayoutType GetTextLayoutType()
        {
            bool left = false;
            bool right = false;
            bool header = false;
            bool footer = false;
            bool center = false;
            TextLayoutType layout;

            //go on all webparts
            foreach (object obj in allWebParts.Keys)
            {
                // Parts that are not SharePoint WebPartPages parts are skipped, so they never
                // affect the chosen layout.
                SPWebPart wp = obj as SPWebPart;

                if (wp != null)
                {
                    string zoneIndex = wp.ZoneID;

                    // Prefixes are tested in a fixed order and the first match wins through
                    // continue, so a zone named HeaderRight counts only as header. The comparison
                    // ignores case under the current culture, so HDR1 also matches.
                    if ((zoneIndex.StartsWith("header", StringComparison.CurrentCultureIgnoreCase) == true) ||
                        (zoneIndex.StartsWith("hdr", StringComparison.CurrentCultureIgnoreCase) == true))
                    {
                        header = true;
                        continue;
                    }

                    if ((zoneIndex.StartsWith("right", StringComparison.CurrentCultureIgnoreCase) == true) ||
                        (zoneIndex.StartsWith("rhs", StringComparison.CurrentCultureIgnoreCase) == true))
                    {
                        right = true;
                        continue;
                    }

                    if ((zoneIndex.StartsWith("footer", StringComparison.CurrentCultureIgnoreCase) == true) ||
                        (zoneIndex.StartsWith("ftr", StringComparison.CurrentCultureIgnoreCase) == true))
                    {
                        footer = true;
                        continue;
                    }

                    if ((zoneIndex.StartsWith("left", StringComparison.CurrentCultureIgnoreCase) == true) ||
                        (zoneIndex.StartsWith("lhs", StringComparison.CurrentCultureIgnoreCase) == true))
                    {
                        left = true;
                        continue;
                    }

                    if ((zoneIndex.StartsWith("center", StringComparison.CurrentCultureIgnoreCase) == true) ||
                        (zoneIndex.StartsWith("mid", StringComparison.CurrentCultureIgnoreCase) == true))
                    {
                        center = true;
                        continue;
                    }
                    // A zone matching none of the prefixes counts as left and its ID is logged. An
                    // unknown zone on its own therefore yields OneColumn.
                    left = true;
                    LogHelper.WriteInfoLog(string.Format(StringResolver.GetString(74785), zoneIndex), new object[0]);
                }
            }
            // This starting value survives only when there is no left or right zone but a header
            // or footer exists. For example, zones Header1 and Footer1 alone give
            // OneColumnWithSideBar.
            layout = TextLayoutType.OneColumnWithSideBar;
           
            if (!(left || right))
            {
                if ((footer || header) == false)
                {
                    layout = TextLayoutType.OneColumn;
                }
            }
            else
            {
                // With any left or right zone, the layout starts from OneColumn. A left zone alone
                // stays OneColumn even with a header or footer, because the later upgrades apply
                // only to side-bar and three-column results.
                layout = TextLayoutType.OneColumn;

                if (right)
                {
                    layout = TextLayoutType.OneColumnWithSideBar;

                    // Three columns need left, center and right together. Center and right without
                    // left stay OneColumnWithSideBar, and a center zone without a right zone
                    // leaves the layout unchanged.
                    if (center && left)
                    {
                        layout = TextLayoutType.ThreeColumn;
                    }
                }


                // Header and footer upgrade in sequence: right plus header gives
                // TwoColumnWithHeader, and a footer then gives TwoColumnWithHeaderNFooter. A
                // footer without a header changes nothing, so left, right and footer give
                // OneColumnWithSideBar.
                if (header && layout == TextLayoutType.OneColumnWithSideBar)
                {
                    layout = TextLayoutType.TwoColumnWithHeader;
                }
                if (header && layout == TextLayoutType.ThreeColumn)
                {
                    layout = TextLayoutType.ThreeColumnWithHeader;
                }
                if (footer && layout == TextLayoutType.TwoColumnWithHeader)
                {
                    layout = TextLayoutType.TwoColumnWithHeaderNFooter;
                }
                // Example: zones Left, Mid, Right, Header and Footer pass through ThreeColumn,
                // then ThreeColumnWithHeader, then this branch. The early return gives the same
                // result as falling through.
                if (footer && layout == TextLayoutType.ThreeColumnWithHeader)
                {
                    layout = TextLayoutType.ThreeColumnWithHeaderNFooter;
                    return layout;
                }
            }


            return layout;
        }

        /// <summary>
        /// Gives the layout object five new, empty collections, then fills them with the Fill
        /// method that matches its runtime type. With no parts, the method returns before assigning
        /// anything, so the layout object's collections are left untouched.
        /// </summary>
        private void SortWPByLayout()
        {
            if ((allWebParts == null) || (allWebParts.Count == 0))
            {
                return;
            }

            layouter.LeftWebParts = new Dictionary<WebPart, bool>(0);
            layouter.CenterWebParts = new Dictionary<WebPart, bool>(0);
            layouter.FooterWebParts = new Dictionary<WebPart, bool>(0);
            layouter.RightWebParts = new Dictionary<WebPart, bool>(0);
            layouter.HeaderWebParts = new Dictionary<WebPart, bool>(0);

            // Because "is" also matches subclasses, the first branch whose type fits decides which
            // Fill method runs.
            if (layouter is OneColumnTextLayout) 
            {
                this.FillOneColumnLayout();
            }
            else if (layouter is OneColumnWithSideBar)
            {
                this.FillTwoColumnLayoutWWebPart();
            }
            else if (layouter is TwoColumnsWithHeaderNFooter)
            {
                this.FillTwoColumnWithFooterHeader();
            }
            else if (layouter is TwoColumnWithHeader)
            {
                this.FillTwoColumnLayoutWithHeader();
            }
            else if (layouter is ThreeColumnsWithHeaderNFooter)
            {
                this.FillThreeColumnWithHeaderFooter();
            }
            else if (layouter is ThreeColumnsWithHeader)
            {
                this.FillThreeColumnWithHeader();
            }
            else if (layouter is ThreeColumnTextLayout)
            {
                this.FillThreeColumnLayout();
            }
        }

        /// <summary>
        /// Every part goes into HeaderWebParts, including parts that are not SPWebPart, which the
        /// other Fill methods skip.
        /// </summary>
        private void FillOneColumnLayout()
        {
            foreach (KeyValuePair<WebPart, bool> kvp in this.allWebParts)
            {
                this.layouter.HeaderWebParts.Add(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Only the full "left" and "right" prefixes are checked here, so "lhs", "rhs", header,
        /// footer, center and unknown zones all go left. For example, "rhs1" counts as right when
        /// the layout is chosen but lands in LeftWebParts.
        /// </summary>
        private void FillTwoColumnLayoutWWebPart()
        {
            foreach (KeyValuePair<WebPart, bool> kvp in this.allWebParts)
            {
                SPWebPart webpart = kvp.Key as SPWebPart;

                if (webpart != null)
                {
                    string zone = webpart.ZoneID;
                    if (zone.StartsWith("left", StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        this.layouter.LeftWebParts.Add(kvp.Key, kvp.Value);
                        continue;
                    }

                    if (zone.StartsWith("right", StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        this.layouter.RightWebParts.Add(kvp.Key, kvp.Value);
                    }
                    else
                    {
                        this.layouter.LeftWebParts.Add(kvp.Key, kvp.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Header, left and right accept both their long and short prefixes. Footer, center and
        /// unknown zones are placed in LeftWebParts.
        /// </summary>
        private void FillTwoColumnLayoutWithHeader()
        {
            foreach (KeyValuePair<WebPart, bool> kvp in this.allWebParts)
            {
                SPWebPart webpart = kvp.Key as SPWebPart;

                if (webpart != null)
                {
                    string zone = webpart.ZoneID;

                    if ((zone.StartsWith("header", StringComparison.CurrentCultureIgnoreCase) == true) ||
                        (zone.StartsWith("hdr", StringComparison.CurrentCultureIgnoreCase) == true))
                    {
                        this.layouter.HeaderWebParts.Add(kvp.Key, kvp.Value);
                        continue;
                    }

                    if ((zone.StartsWith("left", StringComparison.CurrentCultureIgnoreCase) == true) ||
                        (zone.StartsWith("lhs", StringComparison.CurrentCultureIgnoreCase) == true))
                    {
                        this.layouter.LeftWebParts.Add(kvp.Key, kvp.Value);
                        continue;
                    }

                    if ((zone.StartsWith("right", StringComparison.CurrentCultureIgnoreCase) == true) ||
                        (zone.StartsWith("rhs", StringComparison.CurrentCultureIgnoreCase) == true))
                    {
                        this.layouter.RightWebParts.Add(kvp.Key, kvp.Value);
                    }
                    else
                    {
                        this.layouter.LeftWebParts.Add(kvp.Key, kvp.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Zones that match none of header, left or right all go into FooterWebParts, whether they
        /// are footer, center or unknown zones, so a center part appears in the footer.
        /// </summary>
        private void FillTwoColumnWithFooterHeader()
        {
            foreach (KeyValuePair<WebPart, bool> kvp in this.allWebParts)
            {
                SPWebPart webpart = kvp.Key as SPWebPart;

                //Find out the web part zone and acquire webpart manager from the layout

                if (webpart != null)
                {
                    string zone = webpart.ZoneID;

                    if ((zone.StartsWith("header", StringComparison.CurrentCultureIgnoreCase) == true) ||
                      (zone.StartsWith("hdr", StringComparison.CurrentCultureIgnoreCase) == true))
                    {
                        this.layouter.HeaderWebParts.Add(kvp.Key, kvp.Value);
                        continue;
                    }

                    if ((zone.StartsWith("left", StringComparison.CurrentCultureIgnoreCase) == true) ||
                        (zone.StartsWith("lhs", StringComparison.CurrentCultureIgnoreCase) == true))
                    {
                        this.layouter.LeftWebParts.Add(kvp.Key, kvp.Value);
                        continue;
                    }

                    if ((zone.StartsWith("right", StringComparison.CurrentCultureIgnoreCase) == true) ||
                        (zone.StartsWith("rhs", StringComparison.CurrentCultureIgnoreCase) == true))
                    {
                        this.layouter.RightWebParts.Add(kvp.Key, kvp.Value);
                        continue;
                    }

                    if ((zone.StartsWith("footer", StringComparison.CurrentCultureIgnoreCase) == true) ||
                       (zone.StartsWith("ftr", StringComparison.CurrentCultureIgnoreCase) == true))
                    {
                        this.layouter.FooterWebParts.Add(kvp.Key, kvp.Value);
                    }
                    else
                    {
                        this.layouter.FooterWebParts.Add(kvp.Key, kvp.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Right matches only the "right" prefix, so "rhs" zones reach the else and go left, as do
        /// header, footer and unknown zones.
        /// </summary>
        private void FillThreeColumnLayout()
        {
            foreach (KeyValuePair<WebPart, bool> kvp in this.allWebParts)
            {
                SPWebPart webpart = kvp.Key as SPWebPart;

                if (webpart != null)
                {
                    string zone = webpart.ZoneID;

                    if ((zone.StartsWith("left", StringComparison.CurrentCultureIgnoreCase) == true) ||
                        (zone.StartsWith("lhs", StringComparison.CurrentCultureIgnoreCase) == true))
                    {
                        this.layouter.LeftWebParts.Add(kvp.Key, kvp.Value);
                        continue;
                    }

                    if (zone.StartsWith("right", StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        this.layouter.RightWebParts.Add(kvp.Key, kvp.Value);
                        continue;
                    }

                    if ((zone.StartsWith("center", StringComparison.CurrentCultureIgnoreCase) == true) || (zone.StartsWith("mid", StringComparison.CurrentCultureIgnoreCase) == true))
                    {
                        this.layouter.CenterWebParts.Add(kvp.Key, kvp.Value);
                    }
                    else
                    {
                        this.layouter.LeftWebParts.Add(kvp.Key, kvp.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Left, right and header match only their long prefixes, so "lhs", "rhs" and "hdr" zones
        /// reach the else and go into FooterWebParts along with unknown ones. Center and "mid"
        /// zones go to CenterWebParts.
        /// </summary>
        private void FillThreeColumnWithHeaderFooter()
        {
            foreach (KeyValuePair<WebPart, bool> kvp in this.allWebParts)
            {
                SPWebPart webpart = kvp.Key as SPWebPart;

                if (webpart != null)
                {
                    string zone = webpart.ZoneID;

                    if (zone.StartsWith("left", StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        this.layouter.LeftWebParts.Add(kvp.Key, kvp.Value);
                        continue;
                    }

                    if (zone.StartsWith("right", StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        this.layouter.RightWebParts.Add(kvp.Key, kvp.Value);
                        continue;
                    }

                    if (zone.StartsWith("header", StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        this.layouter.HeaderWebParts.Add(kvp.Key, kvp.Value);
                        continue;
                    }

                    if ((zone.StartsWith("footer", StringComparison.CurrentCultureIgnoreCase) == true) || (zone.StartsWith("ftr", StringComparison.CurrentCultureIgnoreCase) == true))
                    {
                        this.layouter.FooterWebParts.Add(kvp.Key, kvp.Value);
                        continue;
                    }

                    if ((zone.StartsWith("center", StringComparison.CurrentCultureIgnoreCase) == true) || (zone.StartsWith("mid", StringComparison.CurrentCultureIgnoreCase) == true))
                    {
                        this.layouter.CenterWebParts.Add(kvp.Key, kvp.Value);
                    }
                    else
                    {
                        this.layouter.FooterWebParts.Add(kvp.Key, kvp.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Header matches only "header" and right matches only "right". Zones starting "hdr", "rhs"
        /// or "footer", and unknown zones, all go into LeftWebParts.
        /// </summary>
        private void FillThreeColumnWithHeader()
        {
            foreach (KeyValuePair<WebPart, bool> kvp in this.allWebParts)
            {
                SPWebPart webpart = kvp.Key as SPWebPart;

                if (webpart != null)
                {
                    string zone = webpart.ZoneID;

                    if ((zone.StartsWith("left", StringComparison.CurrentCultureIgnoreCase) == true) ||
                        (zone.StartsWith("lhs", StringComparison.CurrentCultureIgnoreCase) == true))
                    {
                        this.layouter.LeftWebParts.Add(kvp.Key, kvp.Value);
                        continue;
                    }

                    if (zone.StartsWith("right", StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        this.layouter.RightWebParts.Add(kvp.Key, kvp.Value);
                        continue;
                    }

                    if (zone.StartsWith("header", StringComparison.CurrentCultureIgnoreCase) == true)
                    {
                        this.layouter.HeaderWebParts.Add(kvp.Key, kvp.Value);
                        continue;
                    }

                    if ((zone.StartsWith("center", StringComparison.CurrentCultureIgnoreCase) == true) || 
						(zone.StartsWith("mid", StringComparison.CurrentCultureIgnoreCase) == true))
                    {
						this.layouter.CenterWebParts.Add(kvp.Key, kvp.Value);
                    }
                    else
                    {
                        this.layouter.LeftWebParts.Add(kvp.Key, kvp.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Requires GetTextLayout to have run, since that call sets layouter and the stored page
        /// data. The layout object is initialised with the source map, page URL and existing
        /// content before StartCreateContent runs. The three arguments go straight to
        /// FinishCreateContent, and the returned builder is the layout object's own Content.
        /// </summary>
        public StringBuilder GenerateLayoutContent(bool existHeader, bool existFooter, int colSize)
        {
            this.layouter.InitWebParts(this.targetToSourceWebParts, this.pageUrl, this.existingContent);
            this.layouter.StartCreateContent();

            this.layouter.FinishCreateContent(existHeader, existFooter, colSize);
            return this.layouter.Content;
        }

        /// <summary>
        /// Disposes the layout object and clears both dictionaries, which are the caller's own
        /// instances, so callers should not read them afterwards. Only the two dictionary fields
        /// are set to null; layouter keeps its reference.
        /// </summary>
        public void Dispose()
        {
            if (this.layouter != null)
            {
                this.layouter.Dispose();
            }

            if (this.allWebParts != null)
            {
                this.allWebParts.Clear();
                this.allWebParts = null;
            }

            if (this.targetToSourceWebParts != null)
            {
                this.targetToSourceWebParts.Clear();
                this.targetToSourceWebParts = null;
            }
        }
    }
}
