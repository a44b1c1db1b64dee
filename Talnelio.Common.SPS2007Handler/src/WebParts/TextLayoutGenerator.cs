/*
 * Chooses a page text layout from the zones that a set of SharePoint web parts sit in, then sorts
 * those web parts into the chosen layout's left, right, header, center and footer collections.
 * GetTextLayout keeps the target-to-source map, page URL and existing content, derives a layout
 * type from zone ID prefixes, builds the matching layout object around the given web part manager
 * and distributes the parts into it. GenerateLayoutContent must come after GetTextLayout, because
 * it drives the layout built there with the values kept there. Dispose releases the layout and
 * empties both dictionaries that callers handed in, since the fields hold the callers' own
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls.WebParts;
using Talnelio.Common.SPS2003Handler;
using WebPart = System.Web.UI.WebControls.WebParts.WebPart;
using SPWebPart = Microsoft.SharePoint.WebPartPages.WebPart;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    /// <summary>
    /// Holds per-call state in fields, so one instance serves one page: GetTextLayout fills the
    /// fields that GenerateLayoutContent and the MoveTo methods read.
    /// </summary>
    public class TextLayoutGenerator : LayoutGeneratorBase, IDisposable
    {
        /// <summary>
        /// Layout chosen by GetTextLayout; stays null until then, so ArrangeWebParts and
        /// GenerateLayoutContent depend on that call having run.
        /// </summary>
        private TextLayoutBase hTzLayout;
        /// <summary>
        /// Web parts to place, each with a flag that is copied unchanged into whichever layout
        /// collection the part lands in.
        /// </summary>
        private Dictionary<WebPart, bool> dicWebParts;
        /// <summary>
        /// Stored by GetTextLayout and only passed on to the layout in GenerateLayoutContent;
        /// Dispose clears the caller's dictionary through this reference.
        /// </summary>
        private Dictionary<WebPart, TzSPWebPart> dtxTargetToSourceWebParts;
        private string strPageUrl;
        private string strExistingContent;

        /// <summary>
        /// The dictionary is kept by reference, not copied, and must not be null, because
        /// GetTextLayout enumerates it before ArrangeWebParts' null check is reached.
        /// </summary>
        public TextLayoutGenerator(Dictionary<WebPart, bool> allWebParts)
        {
            dicWebParts = allWebParts;
        }

        /// <summary>
        /// Saves the arguments for GenerateLayoutContent, creates the layout class that matches the
        /// derived type, and fills its five web part collections before returning it.
        /// </summary>
        public TextLayoutBase GetTextLayout(SPLimitedWebPartManager limitedWebPartManager, Dictionary<WebPart, TzSPWebPart> targetToSourceWebParts, string pageUrl, string existingContent)
        {
            LogHelper.LogMessage("[TextLayoutHandler] GetTextLayout", new object[0]);
            TextLayoutType type;
            dtxTargetToSourceWebParts = targetToSourceWebParts;
            strPageUrl = pageUrl;
            strExistingContent = existingContent;
            // The default branch falls back to the one-column layout for any type value without
            // its own case.
            switch ((type = GetAppropriateLayoutType()))
            {
                case TextLayoutType.OneColumn:
                    hTzLayout = new OneColumnTextLayout(limitedWebPartManager);
                    break;

                case TextLayoutType.OneColumnWithSideBar:
                    hTzLayout = new OneColumnWithSideBar(limitedWebPartManager);
                    break;

                case TextLayoutType.TwoColumn:
                    hTzLayout = new TwoColumnTextLayout(limitedWebPartManager);
                    break;

                case TextLayoutType.TwoColumnWithHeader:
                    hTzLayout = new TwoColumnWithHeader(limitedWebPartManager);
                    break;

                case TextLayoutType.TwoColumnWithHeaderNFooter:
                    hTzLayout = new TwoColumnsWithHeaderNFooter(limitedWebPartManager);
                    break;

                case TextLayoutType.ThreeColumn:
                    hTzLayout = new ThreeColumnTextLayout(limitedWebPartManager);
                    break;

                case TextLayoutType.ThreeColumnWithHeader:
                    hTzLayout = new ThreeColumnsWithHeader(limitedWebPartManager);
                    break;

                case TextLayoutType.ThreeColumnWithHeaderNFooter:
                    hTzLayout = new ThreeColumnsWithHeaderNFooter(limitedWebPartManager);
                    break;
                default:
                    hTzLayout = new OneColumnTextLayout(limitedWebPartManager);
                    break;
            }
            LogHelper.LogMessage("[TextLayoutHandler] Type: {0}", new object[] { type });
            // Must run after the switch, because ArrangeWebParts writes into the layout object
            // just created.
            this.ArrangeWebParts();
            return hTzLayout;
        }

        /// <summary>
        /// Sets one flag per zone family, then combines the flags into a type. Zone IDs are matched
        /// by case-insensitive prefix in this order: left/Column1, right/Column3, header/Top,
        /// footer/Bottom, middle/Column2; the first match wins. Parts that are not SharePoint web
        /// parts are ignored.
        /// </summary>
        private TextLayoutType GetAppropriateLayoutType()
        {
            bool left = false, center = false, right = false, header = false, footer = false;

            foreach (var v in dicWebParts.Keys)
            {
                var x = v as SPWebPart;
                if (x == null)
                    continue;

                var zoneId = x.ZoneID;
                if (zoneId.StartsWith("left", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("Column1", StringComparison.CurrentCultureIgnoreCase))
                {
                    left = true;
                    continue;
                }

                if (zoneId.StartsWith("right", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("Column3", StringComparison.CurrentCultureIgnoreCase))
                {
                    right = true;
                    continue;
                }

                if (zoneId.StartsWith("header", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("Top", StringComparison.CurrentCultureIgnoreCase))
                {
                    header = true;
                    continue;
                }

                if (zoneId.StartsWith("footer", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("Bottom", StringComparison.CurrentCultureIgnoreCase))
                {
                    footer = true;
                    continue;
                }

                if (zoneId.StartsWith("middle", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("Column2", StringComparison.CurrentCultureIgnoreCase))
                {
                    center = true;
                    continue;
                }
                // A zone matching none of the prefixes is counted as a left column and logged, so
                // unknown zones still yield at least a one-column layout.
                left = true;
                LogHelper.LogMessage(string.Format("Cant define ColumnType for zone: {0}", zoneId), new object[0]);
            }

            // Starting value; it is also the result when no flag is set, for example with an empty
            // dictionary or one holding only non-SharePoint web parts.
            var type = TextLayoutType.OneColumnWithSideBar;

            // A side column decides the base type: left alone gives OneColumn, right gives
            // OneColumnWithSideBar, and left plus center plus right gives ThreeColumn. Left plus
            // center without right stays OneColumn.
            if (left || right)
            {
                type = TextLayoutType.OneColumn;
                if (right)
                {
                    type = TextLayoutType.OneColumnWithSideBar;
                    if (center && left)
                        type = TextLayoutType.ThreeColumn;
                }

                // These upgrades chain in order: a header upgrades only the sidebar and
                // three-column types, and a footer upgrades only a type that already gained a
                // header. For example right plus header plus footer becomes
                // TwoColumnWithHeaderNFooter, while left plus footer stays OneColumn.
                if (header && type == TextLayoutType.OneColumnWithSideBar)
                    type = TextLayoutType.TwoColumnWithHeader;

                if (header && type == TextLayoutType.ThreeColumn)
                    type = TextLayoutType.ThreeColumnWithHeader;

                if (footer && type == TextLayoutType.TwoColumnWithHeader)
                    type = TextLayoutType.TwoColumnWithHeaderNFooter;

                if (footer && type == TextLayoutType.ThreeColumnWithHeader)
                    type = TextLayoutType.ThreeColumnWithHeaderNFooter;

                return type;
            }

            // Without left or right parts, a header or footer gives OneColumn; center-only parts
            // keep OneColumnWithSideBar.
            if (header || footer)
                type = TextLayoutType.OneColumn;

            return type;
        }

        /// <summary>
        /// Fills the layout's collections according to its runtime class; every MoveTo method reads
        /// the same dicWebParts and adds each part to at most one collection.
        /// </summary>
        private void ArrangeWebParts()
        {

            // Returning here leaves the layout's five collections unset.
            if (dicWebParts == null || dicWebParts.Count == 0)
                return;
            // Fresh empty collections are assigned before distribution, so Add never meets a key
            // from an earlier call; source keys are unique, so duplicates cannot arise.
            hTzLayout.LeftWebParts = new Dictionary<WebPart, bool>(0);
            hTzLayout.RightWebParts = new Dictionary<WebPart, bool>(0);
            hTzLayout.HeaderWebParts = new Dictionary<WebPart, bool>(0);
            hTzLayout.CenterWebParts = new Dictionary<WebPart, bool>(0);
            hTzLayout.FooterWebParts = new Dictionary<WebPart, bool>(0);
            if (hTzLayout is OneColumnTextLayout)
                MoveToOneColLayout();
            else if (hTzLayout is OneColumnWithSideBar)
                MoveToOneColOneCol();
            else if (hTzLayout is TwoColumnsWithHeaderNFooter)
                MoveToTwoColHeaderFooterLayout();
            else if (hTzLayout is TwoColumnWithHeader)
                MoveToTwoColHeaderLayout();
            else if (hTzLayout is ThreeColumnsWithHeaderNFooter)
                MoveToThreeColHeaderFooterLayout();
            else if (hTzLayout is ThreeColumnsWithHeader)
                MoveToThreeColHeaderLayout();
            else if (hTzLayout is ThreeColumnTextLayout)
                MoveToThreeColLayout();
        }

        /// <summary>
        /// Puts every entry into the header collection, including parts that are not SharePoint web
        /// parts, which the other MoveTo methods skip.
        /// </summary>
        private void MoveToOneColLayout()
        {
            foreach (var item in dicWebParts)
            {
                hTzLayout.HeaderWebParts.Add(item.Key, item.Value);
            }
        }

        /// <summary>
        /// Only left/Column1 and right/Column3 zones are told apart; header, footer, middle and
        /// unknown zones all go to the left collection.
        /// </summary>
        private void MoveToOneColOneCol()
        {
            foreach (var v in dicWebParts)
            {
                var x = v.Key as SPWebPart;
                if (x == null)
                    continue;

                var zoneId = x.ZoneID;
                if (zoneId.StartsWith("left", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("Column1", StringComparison.CurrentCultureIgnoreCase))
                {
                    hTzLayout.LeftWebParts.Add(v.Key, v.Value);
                    continue;
                }

                if (zoneId.StartsWith("right", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("Column3", StringComparison.CurrentCultureIgnoreCase))
                {
                    hTzLayout.RightWebParts.Add(v.Key, v.Value);
                    continue;
                }

                hTzLayout.LeftWebParts.Add(v.Key, v.Value);

            }
        }

        /// <summary>
        /// Adds header/Top zones to the header collection; footer, middle and unknown zones go
        /// left.
        /// </summary>
        private void MoveToTwoColHeaderLayout()
        {
            foreach (var v in dicWebParts)
            {
                var x = v.Key as SPWebPart;
                if (x == null)
                    continue;

                var zoneId = x.ZoneID;
                if (zoneId.StartsWith("left", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("Column1", StringComparison.CurrentCultureIgnoreCase))
                {
                    hTzLayout.LeftWebParts.Add(v.Key, v.Value);
                    continue;
                }

                if (zoneId.StartsWith("right", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("Column3", StringComparison.CurrentCultureIgnoreCase))
                {
                    hTzLayout.RightWebParts.Add(v.Key, v.Value);
                    continue;
                }

                if (zoneId.StartsWith("header", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("Top", StringComparison.CurrentCultureIgnoreCase))
                {
                    hTzLayout.HeaderWebParts.Add(v.Key, v.Value);
                    continue;
                }

                hTzLayout.LeftWebParts.Add(v.Key, v.Value);

            }
        }

        /// <summary>
        /// Recognises left, right, header and footer prefixes; middle and unknown zones go to the
        /// footer collection rather than to the left.
        /// </summary>
        private void MoveToTwoColHeaderFooterLayout()
        {
            foreach (var v in dicWebParts)
            {
                var x = v.Key as SPWebPart;
                if (x == null)
                    continue;

                var zoneId = x.ZoneID;
                if (zoneId.StartsWith("left", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("Column1", StringComparison.CurrentCultureIgnoreCase))
                {
                    hTzLayout.LeftWebParts.Add(v.Key, v.Value);
                    continue;
                }

                if (zoneId.StartsWith("right", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("Column3", StringComparison.CurrentCultureIgnoreCase))
                {
                    hTzLayout.RightWebParts.Add(v.Key, v.Value);
                    continue;
                }

                if (zoneId.StartsWith("header", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("Top", StringComparison.CurrentCultureIgnoreCase))
                {
                    hTzLayout.HeaderWebParts.Add(v.Key, v.Value);
                    continue;
                }

                if (zoneId.StartsWith("footer", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("Bottom", StringComparison.CurrentCultureIgnoreCase))
                {
                    hTzLayout.FooterWebParts.Add(v.Key, v.Value);
                    continue;
                }

                // Catch-all target is the footer here, unlike the header-only layout where it is
                // the left collection.
                hTzLayout.FooterWebParts.Add(v.Key, v.Value);
            }
        }

        /// <summary>
        /// Recognises left, right and middle prefixes; header, footer and unknown zones go to the
        /// left collection.
        /// </summary>
        private void MoveToThreeColLayout()
        {
            foreach (var v in dicWebParts)
            {
                var x = v.Key as SPWebPart;
                if (x == null)
                    continue;

                var zoneId = x.ZoneID;
                if (zoneId.StartsWith("left", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("Column1", StringComparison.CurrentCultureIgnoreCase))
                {
                    hTzLayout.LeftWebParts.Add(v.Key, v.Value);
                    continue;
                }

                if (zoneId.StartsWith("right", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("Column3", StringComparison.CurrentCultureIgnoreCase))
                {
                    hTzLayout.RightWebParts.Add(v.Key, v.Value);
                    continue;
                }

                if (zoneId.StartsWith("middle", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("Column2", StringComparison.CurrentCultureIgnoreCase))
                {
                    hTzLayout.CenterWebParts.Add(v.Key, v.Value);
                    continue;
                }

                hTzLayout.LeftWebParts.Add(v.Key, v.Value);
            }
        }

        /// <summary>
        /// Header is matched only by the "header" prefix here, so a "Top" zone falls through to the
        /// left collection.
        /// </summary>
        private void MoveToThreeColHeaderLayout()
        {
            foreach (var v in dicWebParts)
            {
                var x = v.Key as SPWebPart;
                if (x == null)
                    continue;

                var zoneId = x.ZoneID;
                if (zoneId.StartsWith("left", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("Column1", StringComparison.CurrentCultureIgnoreCase))
                {
                    hTzLayout.LeftWebParts.Add(v.Key, v.Value);
                    continue;
                }

                if (zoneId.StartsWith("right", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("Column3", StringComparison.CurrentCultureIgnoreCase))
                {
                    hTzLayout.RightWebParts.Add(v.Key, v.Value);
                    continue;
                }

                if (zoneId.StartsWith("header", StringComparison.CurrentCultureIgnoreCase))
                {
                    hTzLayout.HeaderWebParts.Add(v.Key, v.Value);
                    continue;
                }

                if (zoneId.StartsWith("middle", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("Column2", StringComparison.CurrentCultureIgnoreCase))
                {
                    hTzLayout.CenterWebParts.Add(v.Key, v.Value);
                    continue;
                }

                hTzLayout.LeftWebParts.Add(v.Key, v.Value);
            }
        }

        /// <summary>
        /// Left is matched only by the "left" prefix and header only by "header"; a "Column1" or
        /// "Top" zone matches nothing and lands in the footer collection through the catch-all.
        /// </summary>
        private void MoveToThreeColHeaderFooterLayout()
        {
            foreach (var v in dicWebParts)
            {
                var x = v.Key as SPWebPart;
                if (x == null)
                    continue;

                var zoneId = x.ZoneID;
                if (zoneId.StartsWith("left", StringComparison.CurrentCultureIgnoreCase))
                {
                    hTzLayout.LeftWebParts.Add(v.Key, v.Value);
                    continue;
                }

                if (zoneId.StartsWith("right", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("Column3", StringComparison.CurrentCultureIgnoreCase))
                {
                    hTzLayout.RightWebParts.Add(v.Key, v.Value);
                    continue;
                }

                if (zoneId.StartsWith("header", StringComparison.CurrentCultureIgnoreCase))
                {
                    hTzLayout.HeaderWebParts.Add(v.Key, v.Value);
                    continue;
                }

                if (zoneId.StartsWith("footer", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("Bottom", StringComparison.CurrentCultureIgnoreCase))
                {
                    hTzLayout.FooterWebParts.Add(v.Key, v.Value);
                    continue;
                }

                if (zoneId.StartsWith("middle", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneId.StartsWith("Column2", StringComparison.CurrentCultureIgnoreCase))
                {
                    hTzLayout.CenterWebParts.Add(v.Key, v.Value);
                    continue;
                }

                hTzLayout.FooterWebParts.Add(v.Key, v.Value);

            }
        }

        /// <summary>
        /// Calls must follow GetTextLayout, since hTzLayout and the stored map, URL and content
        /// come from it. The three layout calls run in a fixed order: init with the stored values,
        /// start, then finish with the caller's header, footer and column-size arguments, after
        /// which the layout's Content builder is returned.
        /// </summary>
        public StringBuilder GenerateLayoutContent(bool existHeader, bool existFooter, int colSize)
        {
            hTzLayout.InitWebParts(dtxTargetToSourceWebParts, strPageUrl, strExistingContent);
            hTzLayout.StartCreateContent();
            hTzLayout.FinishCreateContent(existHeader, existFooter, colSize);
            return hTzLayout.Content;
        }


        /// <summary>
        /// The dictionary fields are nulled after clearing, so any GetTextLayout or
        /// GenerateLayoutContent call after Dispose finds no web parts to work with.
        /// </summary>
        public void Dispose()
        {
            if (hTzLayout != null)
                hTzLayout.Dispose();

            if (dicWebParts != null)
            {
                // Clear empties the caller's dictionary as well, because the constructor stored
                // that same instance.
                dicWebParts.Clear();
                dicWebParts = null;
            }

            if (dtxTargetToSourceWebParts != null)
            {
                dtxTargetToSourceWebParts.Clear();
                dtxTargetToSourceWebParts = null;
            }
        }

    }
}
