/*
 * Sorts a page's web parts into a text layout. It reads each SharePoint web part's zone ID and
 * picks a column, header and footer layout from the zone prefixes it finds. It then builds that
 * layout object around the given SPLimitedWebPartManager and fills the layout's left, right,
 * header, center and footer dictionaries. GetTextLayout must run before GenerateLayoutContent,
 * because it creates the layout and stores the mapping, page URL and existing content that
 * GenerateLayoutContent later passes to the layout's InitWebParts. Dispose releases the layout and
 * clears both dictionaries, which are the caller's own instances.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts
{
    using Microsoft.SharePoint.WebPartPages;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Web.UI.WebControls.WebParts;

    /// <summary>
    /// Each instance works on one fixed web part set given at construction. Each GetTextLayout call
    /// replaces the layout and the inputs stored with it.
    /// </summary>
    public class TextLayoutGenerator : GeneratorBase, IDisposable
    {
        /// <summary>
        /// Assigned only by GetTextLayout and null until then, so calling GenerateLayoutContent
        /// first throws a NullReferenceException.
        /// </summary>
        private TextLayoutBase _textLayout;
        /// <summary>
        /// The caller's dictionary, held by reference and not copied. The bool of each entry is
        /// carried unchanged into whichever layout dictionary the part is sorted into.
        /// </summary>
        private Dictionary<System.Web.UI.WebControls.WebParts.WebPart, bool> allWebParts;
        /// <summary>
        /// Not read while sorting; kept only so GenerateLayoutContent can hand it to InitWebParts.
        /// </summary>
        private Dictionary<System.Web.UI.WebControls.WebParts.WebPart, Talnelio.Common.SPS2003Handler.TzSPWebPart> targetToSourceWebParts;
        /// <summary>
        /// Like existingContent, stored by GetTextLayout and used only as an argument to
        /// InitWebParts.
        /// </summary>
        private string _pageUrl; 
        private string existingContent;

        /// <summary>
        /// No null check here: a null dictionary makes GetTextLayout throw when GetTextLayoutType
        /// enumerates its keys.
        /// </summary>
        public TextLayoutGenerator(Dictionary<System.Web.UI.WebControls.WebParts.WebPart, bool> allWebParts)
        {
            this.allWebParts = allWebParts;
        }

        /// <summary>
        /// Picks the layout type from the zones, constructs the matching layout, stores the later
        /// InitWebParts arguments, then distributes the web parts. The returned object is the same
        /// instance that GenerateLayoutContent and Dispose work on.
        /// </summary>
        public TextLayoutBase GetTextLayout(SPLimitedWebPartManager limitedWebPartManager, Dictionary<System.Web.UI.WebControls.WebParts.WebPart, Talnelio.Common.SPS2003Handler.TzSPWebPart> targetToSourceWebParts, string pageUrl, string existingContent)
        {
            LogHelper.LogInfo("Entering method TextLayoutGenerator.GetTextLayout ", new object[0]);
            TextLayoutType tlT;
            // The default branch catches any enum value without its own case and falls back to a
            // one-column layout.
            switch ((tlT = GetTextLayoutType()))
            {
                case TextLayoutType.OneColumn:
                    _textLayout = new OneColumnTextLayout(limitedWebPartManager);
                    break;
                case TextLayoutType.OneColumnWithSideBar:
                    _textLayout = new OneColumnWithSideBar(limitedWebPartManager);
                    break;
                case TextLayoutType.TwoColumn:
                    _textLayout = new TwoColumnTextLayout(limitedWebPartManager);
                    break;
                case TextLayoutType.TwoColumnWithHeader:
                    _textLayout = new TwoColumnWithHeader(limitedWebPartManager);
                    break;
                case TextLayoutType.TwoColumnWithHeaderNFooter:
                    _textLayout = new TwoColumnsWithHeaderNFooter(limitedWebPartManager);
                    break;
                case TextLayoutType.ThreeColumn:
                    _textLayout = new ThreeColumnTextLayout(limitedWebPartManager);
                    break;
                case TextLayoutType.ThreeColumnWithHeader:
                    _textLayout = new ThreeColumnsWithHeader(limitedWebPartManager);
                    break;
                case TextLayoutType.ThreeColumnWithHeaderNFooter:
                    _textLayout = new ThreeColumnsWithHeaderNFooter(limitedWebPartManager);
                    break;
                default:
                    _textLayout = new OneColumnTextLayout(limitedWebPartManager);
                    break;
            }
            LogHelper.LogInfo("TextLayoutGenerator.GetTextLayout Recognized TextLayoutType [{0}]", new object[] { tlT });
            // Stored after the layout is chosen, because neither the type decision nor
            // SetTextLayout reads these values.
            this.targetToSourceWebParts = targetToSourceWebParts;
            _pageUrl = pageUrl;
            this.existingContent = existingContent;
            // Must come after the switch, since it writes into the dictionaries of the layout just
            // created.
            SetTextLayout();
            return _textLayout;
        }

        /// <summary>
        /// Reduces all zone IDs to five flags, then derives one layout. Example: zones
        /// HeaderRightContent, Content, HeaderLeftContent, Header and Footer set all five flags,
        /// and the result moves from OneColumn to OneColumnWithSideBar, then ThreeColumn,
        /// ThreeColumnWithHeader and finally ThreeColumnWithHeaderNFooter.
        /// </summary>
        private TextLayoutType GetTextLayoutType()
        {
            bool hasHeader = false;
            bool hasLeftZone = false;
            bool hasRightZone = false;
            bool hasFooter = false;
            bool hasContent = false;
            foreach (System.Web.UI.WebControls.WebParts.WebPart webPart in allWebParts.Keys)
            {
                // Only SharePoint web parts carry a ZoneID here, so other web part types have no
                // influence on the chosen layout.
                Microsoft.SharePoint.WebPartPages.WebPart spWebPart = webPart as Microsoft.SharePoint.WebPartPages.WebPart;
                if (spWebPart == null)
                {
                    continue;
                }
                string zoneID = spWebPart.ZoneID;
                // The HeaderLeft and HeaderRight prefixes are tested before the plain Header
                // prefix, because they also start with Header. Reordering would count them as
                // header zones. All matches ignore case under the current culture.
                if (zoneID.StartsWith("HeaderLeftContent", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneID.StartsWith("HeaderLeftColumn", StringComparison.CurrentCultureIgnoreCase))
                {
                    hasLeftZone = true;
                }
                else if (zoneID.StartsWith("HeaderRightContent", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneID.StartsWith("HeaderRightColumn", StringComparison.CurrentCultureIgnoreCase))
                {
                    hasRightZone = true;
                }
                else if (zoneID.StartsWith("Header", StringComparison.CurrentCultureIgnoreCase))
                {
                    hasHeader = true;
                }
                else if (zoneID.StartsWith("Footer", StringComparison.CurrentCultureIgnoreCase))
                {
                    hasFooter = true;
                }
                else if (zoneID.StartsWith("Contents", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneID.StartsWith("Content", StringComparison.CurrentCultureIgnoreCase))
                {
                    // A Content zone matters only together with both a left and a right zone,
                    // where it selects the three-column family.
                    hasContent = true;
                }
                else
                {
                    // An unrecognized zone counts as a left column, so a page with only such zones
                    // gets OneColumn rather than the default.
                    hasLeftZone = true;
                    LogHelper.LogInfo(string.Format("Not recognized Zone. ZoneID:[{0}]", zoneID), new object[0]);
                }
            }
            // Kept when no left, right, header or footer zone was seen. This covers an empty
            // dictionary, pages with only Content zones, and pages with no SharePoint web parts.
            TextLayoutType textLayoutType = TextLayoutType.OneColumnWithSideBar;
            // A left zone alone gives OneColumn, and header or footer flags do not change that. A
            // right zone without both Content and left gives OneColumnWithSideBar.
            if (hasLeftZone || hasRightZone)
            {
                textLayoutType = TextLayoutType.OneColumn;
                if (hasRightZone)
                {
                    textLayoutType = TextLayoutType.OneColumnWithSideBar;
                    if (hasContent && hasLeftZone)
                    {
                        textLayoutType = TextLayoutType.ThreeColumn;
                    }
                }
                // These upgrades run in sequence, so each step needs the result of the previous
                // one. Right plus Header gives TwoColumnWithHeader, and adding Footer gives
                // TwoColumnWithHeaderNFooter. Footer without Header leaves the type unchanged.
                if (hasHeader && textLayoutType == TextLayoutType.OneColumnWithSideBar)
                {
                    textLayoutType = TextLayoutType.TwoColumnWithHeader;
                }
                if (hasHeader && textLayoutType == TextLayoutType.ThreeColumn)
                {
                    textLayoutType = TextLayoutType.ThreeColumnWithHeader;
                }
                if (hasFooter && textLayoutType == TextLayoutType.TwoColumnWithHeader)
                {
                    textLayoutType = TextLayoutType.TwoColumnWithHeaderNFooter;
                }
                if (hasFooter && textLayoutType == TextLayoutType.ThreeColumnWithHeader)
                {
                    textLayoutType = TextLayoutType.ThreeColumnWithHeaderNFooter;
                }
            }
            else if (hasFooter || hasHeader)
            {
                // Header or footer zones without any column zone give OneColumn, which places
                // every part into the header dictionary.
                textLayoutType = TextLayoutType.OneColumn;
            }

            return textLayoutType;
        }

        private void SetTextLayout()
        {
            // With nothing to sort, this returns before the five dictionaries are assigned, so the
            // layout keeps whatever its constructor set.
            if (allWebParts == null || allWebParts.Count == 0)
            {
                return;
            }

            // Fresh dictionaries on every call keep Add from throwing on keys left over from an
            // earlier call.
            _textLayout.LeftWebParts = new Dictionary<System.Web.UI.WebControls.WebParts.WebPart, bool>();
            _textLayout.RightWebParts = new Dictionary<System.Web.UI.WebControls.WebParts.WebPart, bool>();
            _textLayout.HeaderWebParts = new Dictionary<System.Web.UI.WebControls.WebParts.WebPart, bool>();
            _textLayout.CenterWebParts = new Dictionary<System.Web.UI.WebControls.WebParts.WebPart, bool>();
            _textLayout.FooterWebParts = new Dictionary<System.Web.UI.WebControls.WebParts.WebPart, bool>();

            // The is operator also matches base types. If one of these layout classes derives from
            // another, the more derived one must be tested first, or it would take the wrong
            // branch. A layout matching no branch keeps five empty dictionaries.
            if (_textLayout is OneColumnTextLayout)
            {
                setLayoutForOneColumn();
            }
            else if (_textLayout is OneColumnWithSideBar)
            {
                setLayoutForOneColumnWithSideBar();
            }
            else if (_textLayout is TwoColumnsWithHeaderNFooter)
            {
                setLayoutForTwoColumnsWithHeaderNFooter();
            }
            else if (_textLayout is TwoColumnWithHeader)
            {
                setLayoutForTwoColumnWithHeader();
            }
            else if (_textLayout is ThreeColumnsWithHeaderNFooter)
            {
                setLayoutForThreeColumnsWithHeaderNFooter();
            }
            else if (_textLayout is ThreeColumnsWithHeader)
            {
                setLayoutForThreeColumnsWithHeader();
            }
            else if (_textLayout is ThreeColumnTextLayout)
            {
                setLayoutForThreeColumnTextLayout();
            }
        }

        /// <summary>
        /// Unlike the other distributors, this skips no entries. Non-SharePoint web parts also land
        /// in HeaderWebParts, and Add cannot meet a duplicate because the keys come from one
        /// dictionary.
        /// </summary>
        private void setLayoutForOneColumn()
        {
            foreach (KeyValuePair<System.Web.UI.WebControls.WebParts.WebPart, bool> webPart in allWebParts)
            {
                _textLayout.HeaderWebParts.Add(webPart.Key, webPart.Value);
            }
        }

        /// <summary>
        /// Only HeaderRightContent goes right. Everything else goes left, including
        /// HeaderRightColumn, even though GetTextLayoutType counts that zone as a right zone.
        /// </summary>
        private void setLayoutForOneColumnWithSideBar()
        {
            foreach (KeyValuePair<System.Web.UI.WebControls.WebParts.WebPart, bool> kvpWebPart in allWebParts)
            {
                if ((kvpWebPart.Key as Microsoft.SharePoint.WebPartPages.WebPart) == null)
                {
                    continue;
                }

                Microsoft.SharePoint.WebPartPages.WebPart spWebPart = kvpWebPart.Key as Microsoft.SharePoint.WebPartPages.WebPart;


                string zoneID = spWebPart.ZoneID;
                if (zoneID.StartsWith("HeaderLeftContent", StringComparison.CurrentCultureIgnoreCase))
                {
                    _textLayout.LeftWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
                else if (zoneID.StartsWith("HeaderRightContent", StringComparison.CurrentCultureIgnoreCase))
                {
                    _textLayout.RightWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
                else
                {
                    _textLayout.LeftWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
            }
        }

        /// <summary>
        /// Recognizes both the Content and Column variants of the left and right header zones.
        /// Content zones and unrecognized zones have no column of their own and go to
        /// FooterWebParts.
        /// </summary>
        private void setLayoutForTwoColumnsWithHeaderNFooter()
        {
            foreach (KeyValuePair<System.Web.UI.WebControls.WebParts.WebPart, bool> kvpWebPart in allWebParts)
            {
                if ((kvpWebPart.Key as Microsoft.SharePoint.WebPartPages.WebPart) == null)
                {
                    continue;
                }
                Microsoft.SharePoint.WebPartPages.WebPart spWebPart = kvpWebPart.Key as Microsoft.SharePoint.WebPartPages.WebPart;
                string zoneID = spWebPart.ZoneID;

                if (zoneID.StartsWith("HeaderLeftContent", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneID.StartsWith("HeaderLeftColumn", StringComparison.CurrentCultureIgnoreCase))
                {
                    _textLayout.LeftWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
                else if (zoneID.StartsWith("HeaderRightContent", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneID.StartsWith("HeaderRightColumn", StringComparison.CurrentCultureIgnoreCase))
                {
                    _textLayout.RightWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
                else if (zoneID.StartsWith("Header", StringComparison.CurrentCultureIgnoreCase))
                {
                    _textLayout.HeaderWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
                else if (zoneID.StartsWith("Footer", StringComparison.CurrentCultureIgnoreCase))
                {
                    _textLayout.FooterWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
                else
                {
                    _textLayout.FooterWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
            }
        }

        /// <summary>
        /// Has no footer branch, so Footer zones, Content zones and unrecognized zones all go to
        /// LeftWebParts.
        /// </summary>
        private void setLayoutForTwoColumnWithHeader()
        {
            foreach (KeyValuePair<System.Web.UI.WebControls.WebParts.WebPart, bool> kvpWebPart in allWebParts)
            {
                if ((kvpWebPart.Key as Microsoft.SharePoint.WebPartPages.WebPart ) == null)
                {
                    continue;
                }
                Microsoft.SharePoint.WebPartPages.WebPart spWebPart = kvpWebPart.Key as Microsoft.SharePoint.WebPartPages.WebPart;
                string zoneID = spWebPart.ZoneID;

                if (zoneID.StartsWith("HeaderLeftContent", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneID.StartsWith("HeaderLeftColumn", StringComparison.CurrentCultureIgnoreCase))
                {
                    _textLayout.LeftWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
                else if (zoneID.StartsWith("HeaderRightContent", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneID.StartsWith("HeaderRightColumn", StringComparison.CurrentCultureIgnoreCase))
                {
                    _textLayout.RightWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
                else if (zoneID.StartsWith("Header", StringComparison.CurrentCultureIgnoreCase))
                {
                    _textLayout.HeaderWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
                else
                {
                    _textLayout.LeftWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
            }
        }

        /// <summary>
        /// Only the Content variants are tested for left and right. A zone such as HeaderLeftColumn
        /// therefore fails those checks and matches the Header prefix, landing in HeaderWebParts.
        /// </summary>
        private void setLayoutForThreeColumnsWithHeaderNFooter()
        {
            foreach (KeyValuePair<System.Web.UI.WebControls.WebParts.WebPart, bool> kvpWebPart in allWebParts)
            {
                if ((kvpWebPart.Key as Microsoft.SharePoint.WebPartPages.WebPart) == null)
                {
                    continue;
                }
                Microsoft.SharePoint.WebPartPages.WebPart spWebPart = kvpWebPart.Key as Microsoft.SharePoint.WebPartPages.WebPart;

                string zoneID = spWebPart.ZoneID;

                if (zoneID.StartsWith("HeaderLeftContent", StringComparison.CurrentCultureIgnoreCase))
                {
                    _textLayout.LeftWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
                else if (zoneID.StartsWith("HeaderRightContent", StringComparison.CurrentCultureIgnoreCase))
                {
                    _textLayout.RightWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
                else if (zoneID.StartsWith("Header", StringComparison.CurrentCultureIgnoreCase))
                {
                    _textLayout.HeaderWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
                else if (zoneID.StartsWith("Footer", StringComparison.CurrentCultureIgnoreCase))
                {
                    _textLayout.FooterWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
                else if (zoneID.StartsWith("Contents", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneID.StartsWith("Content", StringComparison.CurrentCultureIgnoreCase))
                {
                    // The Contents test is covered by the Content prefix. Either spelling ends up
                    // in CenterWebParts.
                    _textLayout.CenterWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
                else
                {
                    // Zones matching no prefix are placed with the footer parts.
                    _textLayout.FooterWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
            }
        }

        /// <summary>
        /// The same as the header-and-footer variant but without a footer branch, so Footer zones
        /// and unrecognized zones go to LeftWebParts.
        /// </summary>
        private void setLayoutForThreeColumnsWithHeader()
        {
            foreach (KeyValuePair<System.Web.UI.WebControls.WebParts.WebPart, bool> kvpWebPart in allWebParts)
            {
                if ((kvpWebPart.Key as Microsoft.SharePoint.WebPartPages.WebPart) == null)
                {
                    continue;
                }
                Microsoft.SharePoint.WebPartPages.WebPart spWebPart = kvpWebPart.Key as Microsoft.SharePoint.WebPartPages.WebPart;

                string zoneID = spWebPart.ZoneID;

                if (zoneID.StartsWith("HeaderLeftContent", StringComparison.CurrentCultureIgnoreCase))
                {
                    _textLayout.LeftWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
                else if (zoneID.StartsWith("HeaderRightContent", StringComparison.CurrentCultureIgnoreCase))
                {
                    _textLayout.RightWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
                else if (zoneID.StartsWith("Header", StringComparison.CurrentCultureIgnoreCase))
                {
                    _textLayout.HeaderWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
                else if (zoneID.StartsWith("Contents", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneID.StartsWith("Content", StringComparison.CurrentCultureIgnoreCase))
                {
                    _textLayout.CenterWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
                else
                {
                    _textLayout.LeftWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
            }
        }

        /// <summary>
        /// Has no header or footer branch. Plain Header, HeaderLeftColumn, HeaderRightColumn,
        /// Footer and unrecognized zones all fall through to LeftWebParts.
        /// </summary>
        private void setLayoutForThreeColumnTextLayout()
        {
            foreach (KeyValuePair<System.Web.UI.WebControls.WebParts.WebPart, bool> kvpWebPart in allWebParts)
            {
                if ((kvpWebPart.Key as Microsoft.SharePoint.WebPartPages.WebPart) == null)
                {
                    continue;
                }
                Microsoft.SharePoint.WebPartPages.WebPart spWebPart = kvpWebPart.Key as Microsoft.SharePoint.WebPartPages.WebPart;
                string zoneID = spWebPart.ZoneID;

                if (zoneID.StartsWith("HeaderLeftContent", StringComparison.CurrentCultureIgnoreCase))
                {
                    _textLayout.LeftWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
                else if (zoneID.StartsWith("HeaderRightContent", StringComparison.CurrentCultureIgnoreCase))
                {
                    _textLayout.RightWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
                else if (zoneID.StartsWith("Contents", StringComparison.CurrentCultureIgnoreCase) ||
                    zoneID.StartsWith("Content", StringComparison.CurrentCultureIgnoreCase))
                {
                    _textLayout.CenterWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
                else
                {
                    _textLayout.LeftWebParts.Add(kvpWebPart.Key, kvpWebPart.Value);
                }
            }
        }

        /// <summary>
        /// The three layout calls run in this order: InitWebParts receives the stored mapping, URL
        /// and content, then content creation starts and is finished. The header, footer and
        /// column-size arguments go only to FinishCreateContent. The returned StringBuilder is the
        /// layout's own Content.
        /// </summary>
        public StringBuilder GenerateLayoutContent(bool existHeader, bool existFooter, int colSize)
        {
            _textLayout.InitWebParts(targetToSourceWebParts, _pageUrl, existingContent);
            _textLayout.StartCreateContent();
            _textLayout.FinishCreateContent(existHeader, existFooter, colSize);
            return _textLayout.Content;
        }

        /// <summary>
        /// After this, allWebParts is null, so a later GetTextLayout throws when it enumerates the
        /// zones.
        /// </summary>
        public void Dispose()
        {
            if (_textLayout != null)
            {
                _textLayout.Dispose();
            }

            if (allWebParts != null)
            {
                // Clearing empties the dictionary the caller passed in, not a copy. Callers must
                // not expect its entries to survive Dispose.
                allWebParts.Clear();
                allWebParts = null;

            }
            if (targetToSourceWebParts != null)
            {
                // Also the caller's instance, so the caller's mapping is emptied as well.
                targetToSourceWebParts.Clear();
                targetToSourceWebParts = null;
            }


        }
    }
}
