namespace Talnelio.Common.SPS2007Handler.WebParts
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text;
	using System.Web.UI.WebControls.WebParts;
	using Microsoft.SharePoint;
	using Microsoft.SharePoint.WebPartPages;
	using Common.SPS2003Handler;

	/// <summary>
	/// The TextLayoutBase creates the target content by placing the source WebParts
	/// into the layout of the page
	/// <para>StartFirstRow</para>
	/// <para>AddWebPart</para>
	/// <para>FinishFirstRow</para>
	/// <para>FinishCreateContent</para>
	/// </summary>
	public abstract class TextLayoutBase : IDisposable
	{
		private StringBuilder content;
		private SPLimitedWebPartManager webPartManager;
		private Dictionary<WebPart, TzSPWebPart> targetToSourceWebParts;
		private string existingContent;
		private Dictionary<WebPart, bool> headerWebParts;

		private Dictionary<WebPart, bool> leftWebParts;
		private Dictionary<WebPart, bool> rightWebParts;
		private Dictionary<WebPart, bool> centerWebParts;
		private Dictionary<WebPart, bool> footerWebParts;
		private string pageUrl = string.Empty;

		/// <summary>
		/// Initializes a new instance of the TextLayoutBase class
		/// </summary>
		/// <param name="limitedWebPartManager">The WebPartManager</param>
		protected TextLayoutBase(SPLimitedWebPartManager limitedWebPartManager)
		{
			this.webPartManager = limitedWebPartManager;
		}

		/// <summary>
		/// Gets the SPLimitedWebPartManager manning the Page [WebPart]
		/// </summary>
		public SPLimitedWebPartManager WebPartManager
		{
			get 
			{ 
				return this.webPartManager; 
			}
		}

		/// <summary>
		/// Init the intenal dictionary with the
		/// target WebParts as a key
		/// and the source webParts object as the value
		/// </summary>
		/// <param name="targetToSourceWebParts">
		/// contain the relations <see cref="WebPart"/> to <see cref="TzSPWebPart"/>
		/// </param>
		/// <param name="pageUrl">Url of the web page that contains the WebParts</param>
		/// <param name="existingContent">content of an existing wiki page</param>
		public void InitWebParts(Dictionary<WebPart, TzSPWebPart> targetToSourceWebParts, string pageUrl, string existingContent)
		{
			this.targetToSourceWebParts = targetToSourceWebParts;
			this.existingContent = existingContent;
			this.pageUrl = pageUrl;
		}

		/// <summary>
		/// Start the work of create the textual layout -
		/// the importing content into target page.
		/// </summary>
		public virtual void StartCreateContent()
		{
			// Data form web parts are removed before the content buffer is created and the outer
			// div is opened. StartTable needs the buffer, so InitContent must come before it.
			ClearExistingWebParts();
			InitContent();
			StartTable();
		}

		/// <summary>
		/// Internal Method 
		/// </summary>
		public void InitContent()
		{
			// This discards any content built earlier. After it runs, only the new layout is kept.
			this.content = new StringBuilder();
		}

		/// <summary>
		/// Removes the data form WebParts from the page
		/// </summary>
		public void ClearExistingWebParts()
		{
			DeployerHelpers.RemoveDataFormWebParts(webPartManager);
		}

		/// <summary>
		/// The virtual FinishCreateContent decide 
		/// how the content of the wiki page to be look like:
		/// if use previous wiki content or not. 
		/// </summary>
		/// <param name="existHeader">true if there is header webparts</param>
		/// <param name="existFooter">true if there is footer webparts</param>
		/// <param name="colSize">the size of the wiki table cols</param>
		public virtual void FinishCreateContent(bool existHeader, bool existFooter, int colSize)
		{
			FinishTable(existHeader, existFooter, colSize);
		}

		/// <summary> Initiates the content of the target wiki page</summary>
		public void StartTable()
		{
			content.Append("<div id=\"c1\">");
		}

		/// <summary>
		/// Completes the content of the target wiki page
		/// </summary>
		/// <param name="existHeader">true if there are header webparts</param>
		/// <param name="existFooter">true if there are footer webparts</param>
		/// <param name="colSize">size of the columns, excluding the header and footer WebParts</param>
		public void FinishTable(bool existHeader, bool existFooter, int colSize)
		{
			// Hidden inputs carry the header and footer flags and the column size in the page
			// markup. bool.ToString gives "True" or "False".
			content.Append("	<input type='hidden' id='xTzExistHeader' value='" + existHeader.ToString() + "' />" + "<input type='hidden' id='xTzExistFooter' value='" +
						   existFooter.ToString() + "' />" + "<input type='hidden' id='xTzColSize' value='" +
						   colSize.ToString() + "' /></div>");
		}

		/// <summary>Call this method before starting to add web parts</summary>
		public void StartFirstRow()
		{
			content.Append("<div id=\"c2\">");
		}

		/// <summary>
		/// Create the Header row of the layout table and generate the 
		/// webpart content according to header webparts
		/// </summary>
		public void CreateHeaderRow()
		{
			// The header cell spans all three columns and is wrapped in its own div row. It must
			// be called after StartCreateContent, because content is only created there.
			StringBuilder webPartsContent = new StringBuilder(string.Empty);
			StartFirstRow();
			webPartsContent.Append("<td colspan='3' id='SP-specialCol'>");
			webPartsContent = AddWebPart(webPartsContent, this.HeaderWebParts);
			webPartsContent.Append("</td>");
			AppendContent(webPartsContent);
			FinishFirstRow();
		}

		/// <summary>
		 /// Create the Footer row of the layout table and generate the,
		 /// webpart content according to footer webparts
		 /// </summary>
		public void CreateFooterRow()
		{
			// This mirrors CreateHeaderRow, but uses the footer web parts and the footer cell id.
			StringBuilder webPartsContent = new StringBuilder(string.Empty);
			StartFirstRow();
			webPartsContent.Append("<td colspan='3' id='SP_FooterWebPart'>");
			webPartsContent = AddWebPart(webPartsContent, this.FooterWebParts);
			webPartsContent.Append("</td>");
			AppendContent(webPartsContent);
			FinishFirstRow();
		}

		/// <summary>
		/// Ends support to support adding web parts.
		/// This method must be called when you finish adding web parts!
		/// </summary>
		public void FinishFirstRow()
		{
			content.Append("</div>");
		}

		/// <summary>Gets the stringBuilder content</summary>
		public StringBuilder Content
		{
			get { return this.content; }
		}

		/// <summary>
		/// <para>Adds the given WebParts to the target page under new ids.</para>
		/// <para>When the target page has no existing content, a placeholder for each WebPart is appended to the column;
		/// otherwise the WebPart ids in the column content are translated to the new ones.</para>
		/// </summary>
		/// <param name="column">contain the mark up content(table rows, columns) as a StringBuilder</param>
		/// <param name="webParts">list of WebParts that server as a dictionary type
		/// -- a KeyValuePair -- 
		/// and contain the WebParts as the key and a bool flag as the value</param>
		/// <returns>StringBuilder of the content</returns>
		public StringBuilder AddWebPart(StringBuilder column, Dictionary<WebPart, bool> webParts)
		{
			WebPart wp = null;
			Guid itemKey;
			// A web is opened on every call and disposed at the end of the method, so web parts in
			// one call share it. It may be null, and then no current web is set.
			SPWeb newWeb = DeployerHelpers.OpenWebByUrl(pageUrl);
			Dictionary<string, string> WebPartId = new Dictionary<string, string>();
			WebPartContentBuilder wpContentBilder = new WebPartContentBuilder();
			bool isNullTarget = string.IsNullOrEmpty(existingContent);
			// Create the Wp dynamic wp Content to be inseted into the [text Layout - col]
			foreach (KeyValuePair<WebPart, bool> webpartIdentfication in webParts)
			{
				wp = webpartIdentfication.Key;
				// Each target web part gets a fresh Guid, so its new ID never collides with the
				// source ID or with other parts on the page.
				itemKey = System.Guid.NewGuid();
				// For example, Guid 1a2b3c4d-0000-1111-2222-333344445555 gives the ID
				// "g_1a2b3c4d_0000_1111_2222_333344445555".
				wp.ID = StorageKeyToId(itemKey);
				try
				{
					// The current web context is switched only for parts flagged true, so that the
					// part is added and saved against the web at pageUrl.
					if (webpartIdentfication.Value)
					{
						if (newWeb != null)
						{
							DeployerHelpers.SetCurrentWeb(newWeb);
						}
					}

					// Every part goes into zone "Col2" with its own ZoneIndex. The header, footer
					// or column placement comes only from the markup built around it.
					try
					{
						this.WebPartManager.AddWebPart(wp, "Col2", wp.ZoneIndex);
						this.WebPartManager.SaveChanges(wp);
					}
					finally
					{
						// This restores the web context that was set above for flagged parts, also
						// when AddWebPart or SaveChanges throws.
						if (webpartIdentfication.Value)
						{
							DeployerHelpers.ClearCurrentWebContext();
						}
					}

					// With no existing wiki content, an empty placeholder div is written for the
					// part. Otherwise the existing markup already refers to the source part, and
					// its ID is rewritten at the end.
					if (isNullTarget)
					{
						// The "N" format gives 32 hex digits with no dashes, so the div id is
						// "div_" followed by those digits.
						string WebPartID = string.Format(CultureInfo.InvariantCulture, "<div id=\"div_{0}\"></div>", itemKey.ToString("N"));
						column.Append(WebPartID);
					}
					else
					{
						TzSPWebPart webPart;
						// Only parts that have a known source entry get an ID mapping. Others are
						// added to the page but are not referenced in the rewritten content.
						if (this.targetToSourceWebParts.TryGetValue(wp, out webPart))
						{
							WebPartId.Add(webPart.UniqueId, wp.UniqueID);
						}
					}

					LogHelper.LogInfo("Webpart - \"{0}\" columns are - join custom webparts!", new object[] { wp.Title });
				}
				catch (Exception ex)
				{
					// Only one level of TargetInvocationException is unwrapped. The original ex is
					// still used for the message stored on the source part.
					Exception e = ex;
					if (e is System.Reflection.TargetInvocationException)
					{
						//// Get the REAL exception from the TargetInvocationException object,
						//// NOTE: this could contain another TargetInvocationException.
						e = e.InnerException;
					}

					TzSPWebPart targetWebPart;

					// A failure is recorded on the source part (Committed false, CommitError set)
					// so the import can report it. The loop continues with the next part.
					if (this.targetToSourceWebParts.TryGetValue(wp, out targetWebPart))
					{
						string errorMsg = string.Format("Failed to add webpart with type \"{0}\";" + "when trying to add web part with the title - \"{1}\" " + "with assembly full: \"{2}\";" + "to the page located: \"{3}\".", targetWebPart.Title, targetWebPart.Type, targetWebPart.Assembly, pageUrl);

						TzSPWebPart sourceWebPart = this.targetToSourceWebParts[wp];
						LogHelper.LogInfo(errorMsg, new object[] { e });
						sourceWebPart.Committed = false;
						sourceWebPart.CommitError = errorMsg + ex.Message;
					}
					else
					{
						LogHelper.LogInfo(string.Format("Failed to add webpart with -{0} , while migrating to: {1}", wp.Title, pageUrl), new object[] { e });
					}
				}
			}

			try
			{
				// The column text is rewritten only when at least one source-to-target ID mapping
				// was collected. With no existing content, the mapping is always empty.
				if (WebPartId.Count > 0)
				{
					column = new StringBuilder(wpContentBilder.ModifyContent(column.ToString(), WebPartId));
					LogHelper.LogInfo("The WebPart instance Id are updated successfully and than inverted into the {0}", new object[] { this.pageUrl });
				}
			}
			catch (Exception ex)
			{
				// If rewriting fails, the original column markup is returned unchanged and the
				// import continues.
				LogHelper.LogInfo(string.Format("Failed to update the WebPart instance Id in the page.{0}. the import process contains, so we're not throwing this error.", this.pageUrl), new object[] { ex });
			}

			DeployerHelpers.DisposeWeb(newWeb);
			return column;
		}

		/// <summary>
		/// We used this function at the time of the wiki creation 
		/// on order to copy the existing  wiki content of the 
		/// target webpage into the new one
		/// </summary>
		/// <param name="column">contain the mark up content(table rows, columns) as a StringBuilder</param>
		public void AddExistingContent(StringBuilder column)
		{
			// A null or empty existing content adds nothing to the column.
			if (!string.IsNullOrEmpty(existingContent))
			{
				column.Append(existingContent);
			}
		}

		/// <summary>
		/// we used this function to append the 
		/// webpart content to the wiki table content
		/// </summary>
		/// <param name="content">webpart tag content</param>
		public void AppendContent(StringBuilder content)
		{
			this.content.Append(content);
		}

		/// <summary>
		/// Convert a StorageKey - The corresponding Guid of this web part from the source content database to the instance strng id stored in XML
		/// </summary>
		/// <param name="storageKey">Guid of the item</param>
		/// <returns>Instance Id string</returns>
		public string StorageKeyToId(Guid storageKey)
		{
			// Guid.Empty maps to an empty string rather than "g_" followed by zeros.
			if (storageKey != Guid.Empty)
			{
				return ("g_" + storageKey.ToString().Replace('-', '_'));
			}

			return string.Empty;
		}

		/// <summary>
		/// This property contain a list of webParts that are found under the HeaderWebParts attar ZoneId,
		/// and nust be placed in the header.
		/// the dictionary contain the a key value webpart and value bool type that,
		/// expresses if the webpart exits in the target.
		/// </summary>
		public Dictionary<WebPart, bool> HeaderWebParts
		{
			get { return this.headerWebParts; }
			set { this.headerWebParts = value; }
		}

		/// <summary>
		/// This property contain a list of webParts that are found under the LeftWebParts attar ZoneId,
		/// and nust be placed in the Left collomn.
		/// the dictionary contain the a key value webpart and value bool type that,
		/// expresses if the webpart exits in the target.
		/// </summary>
		public Dictionary<WebPart, bool> LeftWebParts
		{
			get { return this.leftWebParts; }
			set { this.leftWebParts = value; }
		}

		/// <summary>
		/// This property contain a list of webParts that are found under the RightWebParts attar ZoneId,
		/// and nust be placed in the Right collomn.
		/// the dictionary contain the a key value webpart and value bool type that,
		/// expresses if the webpart exits in the target.
		/// </summary>
		public Dictionary<WebPart, bool> RightWebParts
		{
			get { return this.rightWebParts; }
			set { this.rightWebParts = value; }
		}

		/// <summary>
		/// This property contain a list of webParts that are found under the CenterWebParts attar ZoneId,
		/// and nust be placed in the Center collomn.
		/// the dictionary contain the a key value webpart and value bool type that,
		/// expresses if the webpart exits in the target.
		/// </summary>
		public Dictionary<WebPart, bool> CenterWebParts
		{
			get { return this.centerWebParts; }
			set { this.centerWebParts = value; }
		}

		/// <summary>
		/// This property contain a list of webParts that are found under the FooterWebParts attar ZoneId,
		/// and nust be placed in the file footer.
		/// the dictionary contain the a key value webpart and value bool type that,
		/// expresses if the webpart exits in the target.
		/// </summary>
		public Dictionary<WebPart, bool> FooterWebParts
		{
			get { return this.footerWebParts; }
			set { this.footerWebParts = value; }
		}

		#region IDisposable Members

		/// <summary>
		/// Releases the WebPart manager, its web and the internal collections
		/// </summary>
		public void Dispose()
		{
			// The manager's web is disposed along with the manager. Callers must not use that web
			// after Dispose.
			if (webPartManager != null)
			{
				webPartManager.Web.Dispose();
				webPartManager.Dispose();
				webPartManager = null;
			}

			if (targetToSourceWebParts != null)
			{
				this.targetToSourceWebParts.Clear();
				this.targetToSourceWebParts = null;
			}

			// After Dispose, every collection and the content are null, so the instance cannot be
			// reused without calling InitWebParts and StartCreateContent again.
			this.content = null;
			if (headerWebParts != null)
			{
				headerWebParts.Clear();
				headerWebParts = null;
			}

			if (leftWebParts != null)
			{
				leftWebParts.Clear();
				leftWebParts = null;
			}

			if (rightWebParts != null)
			{
				rightWebParts.Clear();
				rightWebParts = null;
			}

			if (centerWebParts != null)
			{
				centerWebParts.Clear();
				centerWebParts = null;
			}

			if (footerWebParts != null)
			{
				footerWebParts.Clear();
				footerWebParts = null;
			}
		}

		#endregion
	}
}
