/*
 * Chooses a text page layout from the zones that a page's web parts sit in, builds the matching
 * layout object, and sorts the web parts into its header, left, center, right and footer
 * collections. The caller passes the web part map to the constructor, then calls GetTextLayout,
 * which picks the layout, stores the source mapping, page URL and existing content, and divides
 * the parts. GenerateLayoutContent relies on all of that stored state, so it must come after
 * GetTextLayout. Dispose releases the layout and empties both stored dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common.SPS2003Handler;
using WebPart = System.Web.UI.WebControls.WebParts.WebPart;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
	/// <summary>
	/// Holds state between the two public steps, so one instance serves one page.
	/// </summary>
	public class TextLayoutGenerator : ILayoutContentGenerator, IDisposable
	{
		/// <summary>
		/// Stays null until GetTextLayout runs, so GenerateLayoutContent called earlier throws a
		/// NullReferenceException.
		/// </summary>
		private TextLayoutBase _textLayout;
		/// <summary>
		/// The same dictionary object the caller passed in, not a copy. Each bool value is carried
		/// unchanged into whichever layout collection its web part lands in.
		/// </summary>
		private Dictionary<WebPart, bool> _allWebParts;
		/// <summary>
		/// Not read here beyond being passed to the layout's InitWebParts.
		/// </summary>
		private Dictionary<WebPart, TzSPWebPart> _targetToSourceWebParts;
		private string pageUrl;
		private string _existingContent;

		/// <summary>
		/// Only stores the reference, so later changes the caller makes to the map are seen by
		/// GetTextLayout.
		/// </summary>
		public TextLayoutGenerator(Dictionary<WebPart, bool> allWebParts)
		{
			_allWebParts = allWebParts;
		}

		public TextLayoutBase GetTextLayout(SPLimitedWebPartManager limitedWebPartManager, 
			Dictionary<WebPart, TzSPWebPart> targetToSourceWebParts, String pageUrl, string existingContent)
		{
            LogHelper.LogInfo("Text Layout Generator is called to prepare the page.");

			// The layout depends only on the ZoneID prefixes of the SharePoint web parts in the
			// map.
			var textLayout = GetTextLayoutType();
			LogHelper.LogInfo("The calculated page TextLayout that we create:[{0}]", textLayout);
			switch (textLayout)
			{
				case TextLayoutType.OneColumn:
					{
						_textLayout = new OneColumnTextLayout(limitedWebPartManager);
						break;
					}
				case TextLayoutType.OneColumnWithSideBar:
					{
						_textLayout = new OneColumnWithSideBar(limitedWebPartManager);
						break;
					}
				case TextLayoutType.TwoColumn:
					{
						_textLayout = new TwoColumnTextLayout(limitedWebPartManager);
						break;
					}
				case TextLayoutType.TwoColumnWithHeader:
					{
						_textLayout = new TwoColumnWithHeader(limitedWebPartManager);
						break;
					}
				case TextLayoutType.TwoColumnWithHeaderNFooter:
					{
						_textLayout = new TwoColumnsWithHeaderNFooter(limitedWebPartManager);
						break;
					}
				case TextLayoutType.ThreeColumn:
					{
						_textLayout = new ThreeColumnTextLayout(limitedWebPartManager);
						break;
					}
				case TextLayoutType.ThreeColumnWithHeader:
					{
						_textLayout = new ThreeColumnsWithHeader(limitedWebPartManager);
						break;
					}
				case TextLayoutType.ThreeColumnWithHeaderNFooter:
					{
						_textLayout = new ThreeColumnsWithHeaderNFooter(limitedWebPartManager);
						break;
					}
				// Any value without its own case gets the one-column layout.
				default:
					{
						_textLayout = new OneColumnTextLayout(limitedWebPartManager);
						break;
					}
			}

			_targetToSourceWebParts = targetToSourceWebParts;
			this.pageUrl = pageUrl;
			_existingContent = existingContent;
			// Must follow the assignment of _textLayout, since dividing fills that object's
			// collections.
			DivideWebParts();

			return _textLayout;
		}

		/// <summary>
		/// Sets one flag per zone group that holds at least one SharePoint web part, then maps the
		/// flag combination to a layout. Parts of other web part types are skipped, so an empty map
		/// or one with only such parts returns the initial OneColumnWithSideBar.
		/// </summary>
		private TextLayoutType GetTextLayoutType()
		{
			var textLayoutType = TextLayoutType.OneColumnWithSideBar;

			var headerZone = false;
			var leftZone = false;
			var rightZone = false;
			var centerZone = false;
			var footerZone = false;
			foreach (WebPart webPart in _allWebParts.Keys)
			{
				//Check if WebPart is exists on special zones
				var wp = webPart as Microsoft.SharePoint.WebPartPages.WebPart;
				if (wp != null)
				{
					// Matching is by case-insensitive prefix, and the continue statements mean the
					// first matching group wins, tested in the order left, right, center, header,
					// footer.
					var zone = wp.ZoneID;
					if ((zone.StartsWith("lefthometext", StringComparison.CurrentCultureIgnoreCase)) ||
						(zone.StartsWith("expertleft", StringComparison.CurrentCultureIgnoreCase)))
					{
						leftZone = true;
						continue;
					}
					if ((zone.StartsWith("righthometext", StringComparison.CurrentCultureIgnoreCase)) ||
						(zone.StartsWith("expertright", StringComparison.CurrentCultureIgnoreCase)))
					{
						rightZone = true;
						continue;
					}
					if ((zone.StartsWith("homepagetext", StringComparison.CurrentCultureIgnoreCase)) ||
						(zone.StartsWith("expertcenter", StringComparison.CurrentCultureIgnoreCase)))
					{
						centerZone = true;
						continue;
					}
					if ((zone.StartsWith("header", StringComparison.CurrentCultureIgnoreCase)) ||
						(zone.StartsWith("expertheader", StringComparison.CurrentCultureIgnoreCase)))
					{
						headerZone = true;
						continue;
					}
					if ((zone.StartsWith("footer", StringComparison.CurrentCultureIgnoreCase)) ||
						(zone.StartsWith("expertfooter", StringComparison.CurrentCultureIgnoreCase)))
					{
						footerZone = true;
						continue;
					}
					// A zone with no known prefix is counted as left, so it can turn a page with a
					// right zone into a three-column or wider layout.
					LogHelper.LogInfo(String.Format("Not found webpart on zone[{0}]  assuming left row", zone));
					leftZone = true;
				}
			}

			// Traces: left only gives OneColumn; right alone, or left and right, give
			// OneColumnWithSideBar; left, right and center give ThreeColumn. A header upgrades
			// only the sidebar and three-column results. Right plus header gives
			// TwoColumnWithHeader, and adding a footer gives TwoColumnWithHeaderNFooter. A footer
			// without a header changes nothing, and left plus header stays OneColumn.
			if (leftZone || rightZone)
			{
				textLayoutType = TextLayoutType.OneColumn;
				if (rightZone)
				{
					textLayoutType = TextLayoutType.OneColumnWithSideBar;
					if (centerZone && leftZone)
						textLayoutType = TextLayoutType.ThreeColumn;
				}

				if (headerZone && textLayoutType == TextLayoutType.OneColumnWithSideBar) 
					textLayoutType = TextLayoutType.TwoColumnWithHeader;
			
				if (headerZone && textLayoutType == TextLayoutType.ThreeColumn)  
					textLayoutType = TextLayoutType.ThreeColumnWithHeader;

				if (footerZone && textLayoutType == TextLayoutType.TwoColumnWithHeader) 
					textLayoutType = TextLayoutType.TwoColumnWithHeaderNFooter;
			
				if (footerZone && textLayoutType == TextLayoutType.ThreeColumnWithHeader)
					textLayoutType = TextLayoutType.ThreeColumnWithHeaderNFooter;
			}
			else if (footerZone || headerZone)
				textLayoutType = TextLayoutType.OneColumn;

			// With no left or right zone, a header or footer yields OneColumn, while center-only
			// parts keep the initial OneColumnWithSideBar.
			return textLayoutType;
		}

		/// <summary>
		/// This function divides all web parts into the dict in the 
		/// TextLayout class
		/// </summary>
		private void DivideWebParts()
		{
			//If there are no web parts, return
			if (_allWebParts == null || _allWebParts.Count <= 0)
				return;

			// The five collections are created only when at least one web part exists. Every
			// placement method below adds into them, so they must exist before the dispatch.
			_textLayout.LeftWebParts = new Dictionary<WebPart, bool>(0);
			_textLayout.CenterWebParts = new Dictionary<WebPart, bool>(0);
			_textLayout.FooterWebParts = new Dictionary<WebPart, bool>(0);
			_textLayout.HeaderWebParts = new Dictionary<WebPart, bool>(0);
			_textLayout.RightWebParts = new Dictionary<WebPart, bool>(0);

			// Because "is" also matches derived types, if one layout class inherits from another,
			// the more specific check has to come earlier in this chain.
			if (_textLayout is OneColumnTextLayout)
			{
				PlaceWebPartsIntoOneColumnTextLayout();
			}
			else if (_textLayout is OneColumnWithSideBar)
			{
				PlaceWebPartsIntoOneColumnWithSideBar();
			}
			else if (_textLayout is TwoColumnsWithHeaderNFooter)
				{
				PlaceWebPartsIntoTwoColumnWithHeaderNFooter();
				}
			else if (_textLayout is TwoColumnWithHeader)
			{
				PlaceWebPartsIntoTwoColumnWithHeader();
			}
			else if (_textLayout is ThreeColumnsWithHeaderNFooter)
			{
				PlaceWebPartsIntoThreeColumnWithHeaderNFooter();
			}
			else if (_textLayout is ThreeColumnsWithHeader)
			{
				PlaceWebPartsIntoThreeColumnWithHeader();
			}
			else if (_textLayout is ThreeColumnTextLayout)
			{
				PlaceWebPartsIntoThreeColumnLayout();
			}
		}

		/// <summary>
		/// All parts go into the header collection, with no type filter, so web parts that are not
		/// SharePoint web parts are kept here. Map keys are unique, so Add never meets a duplicate.
		/// </summary>
		private void PlaceWebPartsIntoOneColumnTextLayout()
		{
			foreach (var keyValuePair in _allWebParts)
			{
				_textLayout.HeaderWebParts.Add(keyValuePair.Key, keyValuePair.Value);
			}
		}

		/// <summary>
		/// Parts that are not SharePoint web parts are dropped. Only the plain home-text prefixes
		/// are tested, so "expertright…" zones fall to the else branch and land in the left column.
		/// </summary>
		private void PlaceWebPartsIntoOneColumnWithSideBar()
		{
			foreach (var keyValuePair in _allWebParts)
			{
				var wp = keyValuePair.Key as Microsoft.SharePoint.WebPartPages.WebPart;
				if (wp == null)
					continue;
				
				var zone = wp.ZoneID;
				if (zone.StartsWith("lefthometext", StringComparison.CurrentCultureIgnoreCase))
				{
					_textLayout.LeftWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
				else if (zone.StartsWith("righthometext", StringComparison.CurrentCultureIgnoreCase))
				{
					_textLayout.RightWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
				else
				{
					_textLayout.LeftWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
			}
		}

		/// <summary>
		/// Includes the expert prefixes for left, right and header. Center and footer zones have no
		/// column here and go to the left.
		/// </summary>
		private void PlaceWebPartsIntoTwoColumnWithHeader()
		{
			foreach (var keyValuePair in _allWebParts)
			{
				var wp = keyValuePair.Key as Microsoft.SharePoint.WebPartPages.WebPart;
				if (wp == null)
					continue;
				var zone = wp.ZoneID;
				if (zone.StartsWith("lefthometext", StringComparison.CurrentCultureIgnoreCase) ||
					zone.StartsWith("expertleft", StringComparison.CurrentCultureIgnoreCase))
				{
					_textLayout.LeftWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
				else if (zone.StartsWith("righthometext", StringComparison.CurrentCultureIgnoreCase) ||
						zone.StartsWith("expertright", StringComparison.CurrentCultureIgnoreCase))
				{
					_textLayout.RightWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
				else if (zone.StartsWith("header", StringComparison.CurrentCultureIgnoreCase) ||
						zone.StartsWith("expertheader", StringComparison.CurrentCultureIgnoreCase))
				{
					_textLayout.HeaderWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
				else
				{
					_textLayout.LeftWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
			}
		}

		/// <summary>
		/// Anything that is not left, right or header goes to the footer, including center zones
		/// such as "homepagetext…".
		/// </summary>
		private void PlaceWebPartsIntoTwoColumnWithHeaderNFooter()
		{
			foreach (KeyValuePair<WebPart, bool> keyValuePair in _allWebParts)
			{
				var wp = keyValuePair.Key as Microsoft.SharePoint.WebPartPages.WebPart;
				if (wp == null)
					continue;
				var zone = wp.ZoneID;
				if (zone.StartsWith("lefthometext", StringComparison.CurrentCultureIgnoreCase) ||
					zone.StartsWith("expertleft", StringComparison.CurrentCultureIgnoreCase))
				{
					_textLayout.LeftWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
				else if (zone.StartsWith("righthometext", StringComparison.CurrentCultureIgnoreCase) ||
						zone.StartsWith("expertright", StringComparison.CurrentCultureIgnoreCase))
				{
					_textLayout.RightWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
				else if (zone.StartsWith("header", StringComparison.CurrentCultureIgnoreCase) ||
						zone.StartsWith("expertheader", StringComparison.CurrentCultureIgnoreCase))
				{
					_textLayout.HeaderWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
				else
				{
					_textLayout.FooterWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
			}
		}

		/// <summary>
		/// Center accepts both prefixes, but left and right test only the home-text ones. For
		/// example "expertleft2" and "expertright2" both reach the else branch and go to the left
		/// column.
		/// </summary>
		private void PlaceWebPartsIntoThreeColumnLayout()
		{
			foreach (var keyValuePair in _allWebParts)
			{
				var wp = keyValuePair.Key as Microsoft.SharePoint.WebPartPages.WebPart;
				if (wp == null)
					continue;
				var zone = wp.ZoneID;

				if (zone.StartsWith("lefthometext", StringComparison.CurrentCultureIgnoreCase))
				{
					_textLayout.LeftWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
				else if (zone.StartsWith("righthometext", StringComparison.CurrentCultureIgnoreCase))
				{
					_textLayout.RightWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
				else if (zone.StartsWith("homepagetext", StringComparison.CurrentCultureIgnoreCase) ||
						zone.StartsWith("expertcenter", StringComparison.CurrentCultureIgnoreCase))
				{
					_textLayout.CenterWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
				else
				{
					_textLayout.LeftWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
			}
		}

		/// <summary>
		/// Only the plain "header" prefix reaches the header collection. "expertheader…" zones fall
		/// through to the left column, as do footer zones.
		/// </summary>
		private void PlaceWebPartsIntoThreeColumnWithHeader()
		{
			foreach (var keyValuePair in _allWebParts)
			{
				var wp = keyValuePair.Key as Microsoft.SharePoint.WebPartPages.WebPart;
				if (wp == null)
					continue;
				var zone = wp.ZoneID;

				if (zone.StartsWith("lefthometext", StringComparison.CurrentCultureIgnoreCase))
				{
					_textLayout.LeftWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
				else if (zone.StartsWith("righthometext", StringComparison.CurrentCultureIgnoreCase))
				{
					_textLayout.RightWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
				else if (zone.StartsWith("header", StringComparison.CurrentCultureIgnoreCase))
				{
					_textLayout.HeaderWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
				else if (zone.StartsWith("homepagetext", StringComparison.CurrentCultureIgnoreCase) ||
						zone.StartsWith("expertcenter", StringComparison.CurrentCultureIgnoreCase))
				{
					_textLayout.CenterWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
				else
				{
					_textLayout.LeftWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
			}
		}

		/// <summary>
		/// Unrecognised zones go to the footer here, unlike the other multi-column methods, which
		/// default to the left. "expertheader…" zones also end up in the footer.
		/// </summary>
		private void PlaceWebPartsIntoThreeColumnWithHeaderNFooter()
		{
			foreach (var keyValuePair in _allWebParts)
			{
				var wp = keyValuePair.Key as Microsoft.SharePoint.WebPartPages.WebPart;
				if (wp == null)
					continue;
				var zone = wp.ZoneID;

				if (zone.StartsWith("lefthometext", StringComparison.CurrentCultureIgnoreCase))
				{
					_textLayout.LeftWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
				else if (zone.StartsWith("righthometext", StringComparison.CurrentCultureIgnoreCase))
				{
					_textLayout.RightWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
				else if (zone.StartsWith("header", StringComparison.CurrentCultureIgnoreCase))
				{
					_textLayout.HeaderWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
				else if (zone.StartsWith("footer", StringComparison.CurrentCultureIgnoreCase))
				{
					_textLayout.FooterWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
				else if (zone.StartsWith("homepagetext", StringComparison.CurrentCultureIgnoreCase) ||
						zone.StartsWith("expertcenter", StringComparison.CurrentCultureIgnoreCase))
				{
					_textLayout.CenterWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
				else
				{
					_textLayout.FooterWebParts.Add(keyValuePair.Key, keyValuePair.Value);
				}
			}
		}

		/// <summary>
		/// Generating page design - the TextLayout object gets the web parts
		/// and creates the whole page content
		/// </summary>
		public System.Text.StringBuilder GenerateLayoutContent(bool existHeader, bool existFooter, int colSize)
		{
			// The three calls run in this order: the layout first receives the source mapping, URL
			// and existing content, then builds and finishes its content. The header, footer and
			// column-size arguments only reach FinishCreateContent.
			_textLayout.InitWebParts(_targetToSourceWebParts, pageUrl, _existingContent);
			_textLayout.StartCreateContent();
			_textLayout.FinishCreateContent(existHeader, existFooter, colSize);
			return _textLayout.Content;
		}

		/// <summary>
		/// Both dictionaries are the caller's own objects, so clearing them also empties the
		/// caller's copies. Setting the fields to null means any later call to GetTextLayout or
		/// GenerateLayoutContent fails.
		/// </summary>
		public void Dispose()
		{
			if (_textLayout != null) _textLayout.Dispose();

			if (_allWebParts != null)
			{
				_allWebParts.Clear();
				_allWebParts = null;
			}

			if (_targetToSourceWebParts != null)
			{
				_targetToSourceWebParts.Clear();
				_targetToSourceWebParts = null;
			}
		}
	}
}
