using System;
using System.Xml;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls.WebParts;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.Tools;

namespace Talnelio.Common.SPS2007Handler.WebParts {
	/// <summary>
	/// Builds the target page body as an HTML table in a fixed order. StartCreateContent comes
	/// first, then the header and footer rows, then FinishCreateContent. Content stays null until
	/// InitContent runs.
	/// </summary>
	public abstract class TextLayoutBase : IDisposable {
		private StringBuilder content;
		private SPLimitedWebPartManager webPartManager;
		private Dictionary<WebPart, TzSPWebPart> targetToSourceWebParts;
		private string contentPageUrl = string.Empty;
		private string existingContent;
		private Dictionary<WebPart, bool> headerWebParts;
		private Dictionary<WebPart, bool> leftWebParts;
		private Dictionary<WebPart, bool> rightWebParts;
		private Dictionary<WebPart, bool> centerWebParts;
		private Dictionary<WebPart, bool> footerWebParts;

		protected TextLayoutBase(SPLimitedWebPartManager limitedWebPartManager) {
			webPartManager = limitedWebPartManager;
		}

		public SPLimitedWebPartManager WebPartManager {
			get { return webPartManager; }
		}

		/// <summary>
		/// Set parameters, prepare for create page HTML.
		/// </summary>
		/// <param name="targetToSourceWebParts">Dictionary where key represent Web Part for target page, value - from source page.</param>
		/// <param name="pageUrl">Target page url.</param>
		/// <param name="existingContent">Exist content for single (body) web part page.</param>
		public void InitWebParts(Dictionary<WebPart, TzSPWebPart> targetToSourceWebParts, string pageUrl, string existingContent) {
			this.targetToSourceWebParts = targetToSourceWebParts;
			contentPageUrl = pageUrl;
			this.existingContent = existingContent;
		}

		/// <summary>
		/// Starts the create content.
		/// </summary>
		public virtual void StartCreateContent() {
			// Custom parts already on the target page are deleted before new ones are added, so a
			// rerun does not stack duplicates.
			ClearExistingWebParts();
			InitContent();
			StartTable();
		}

		public void InitContent() {
			content = new StringBuilder();
		}

		/// <summary>
		/// Clears the existing web parts.
		/// </summary>
		public void ClearExistingWebParts() {
			SharePointUtils.DeleteCustomWebParts(webPartManager);
		}

		/// <summary>
		/// Finishes the create content.
		/// </summary>
		public virtual void FinishCreateContent(bool existHeader, bool existFooter, int colSize) {
			FinishTable(existHeader, existFooter, colSize);

		}

		public void StartTable() {
			content.Append("<table width=\"100%\" style=\"margin-left:2px;margin-right:2px\" cellspacing=\"0\" cellpadding=\"0\" border=\"1\" valign=\"top\" class=\"tableReset\"> ");
		}

		public void FinishTable(bool existHeader, bool existFooter, int colSize) {
			// Booleans print as "true" or "false" here. The table is closed after the script tag.
			content.Append("<script language=\"javascript\">tableOptimize(" + existHeader.ToString().ToLowerInvariant() + "," + existFooter.ToString().ToLowerInvariant() + "," + colSize.ToString() + ")</script></table>");
		}

		public void StartFirstRow() {
			content.Append("<tr> ");
		}

		/// <summary>
		/// The header row is one cell holding every header part. The footer row below has the same
		/// shape.
		/// </summary>
		public void CreateHeaderRow() {
			//create columns
			StringBuilder columnBuilder = new StringBuilder("");
			StartFirstRow();
			columnBuilder.Append("<td width=\"1%\" valign=\"top\" class=\"empty\">");
			columnBuilder = AddWebPart(columnBuilder, HeaderWebParts);
			columnBuilder.Append("</td>");
			AppendContent(columnBuilder);
			FinishFirstRow();
		}

		public void CreateFooterRow() {
			//create columns
			StringBuilder columnBuilder = new StringBuilder("");
			StartFirstRow();
			columnBuilder.Append("<td width=\"1%\" valign=\"top\" class=\"empty\">");
			columnBuilder = AddWebPart(columnBuilder, FooterWebParts);
			columnBuilder.Append("</td>");
			AppendContent(columnBuilder);
			FinishFirstRow();
		}

		public void FinishFirstRow() {
			content.Append("</tr>");
		}

		/// <summary>
		/// Gets the content.
		/// </summary>
		/// <value>The content.</value>
		public StringBuilder Content {
			get { return content; }
		}

		/// <summary>
		/// Adds the web part.
		/// </summary>
		/// <param name="column">The column.</param>
		public StringBuilder AddWebPart(StringBuilder column, Dictionary<WebPart, bool> webParts) {
			WebPart destinationPartToAdd;
			Guid storageKey;

			SPWeb contentWeb = SharePointUtils.OpenWeb(contentPageUrl);

			Dictionary<string, string> mapUniqueIdToDestinationUniqueId = new Dictionary<string, string>();
			WebPartContentBuilder webPartContentBuilder = new WebPartContentBuilder();
			// An empty or null existingContent selects the delete-marker path: each added part
			// gets a TzDeleteMeWebPart tag in the column. Otherwise no tag is written and only the
			// source-to-target UniqueId map is collected.
			bool deletePage = string.IsNullOrEmpty(existingContent);
			foreach (KeyValuePair<WebPart, bool> templatePartVisibilityKeyPair in webParts) {
				destinationPartToAdd = templatePartVisibilityKeyPair.Key;
				storageKey = Guid.NewGuid();
				// A fresh key per part gives each part a new ID, so repeated runs never reuse an
				// earlier control ID. See StorageKeyToId for the format.
				destinationPartToAdd.ID = StorageKeyToId(storageKey);

				try {
					// The value marks a visible part. Only then is the content web set on the HTTP
					// context around AddWebPart and SaveChanges, and cleared right after.
					if (templatePartVisibilityKeyPair.Value) {
						if (contentWeb != null) {
							SharePointUtils.SetHttpContextWeb(contentWeb);
						}
					}
					try {
						webPartManager.AddWebPart(destinationPartToAdd, "wpz", destinationPartToAdd.ZoneIndex);
						webPartManager.SaveChanges(destinationPartToAdd);
					} finally {
						// The context set above is cleared also when AddWebPart or SaveChanges throws.
						if (templatePartVisibilityKeyPair.Value) {
							SharePointUtils.ClearHttpContext();
						}
					}

					if (deletePage) {
						string webpartHtml = string.Format(CultureInfo.InvariantCulture,
							"<WebPartPages:TzDeleteMeWebPart ID=\"" + destinationPartToAdd.ID + "\" runat=\"server\"/>", storageKey.ToString("N"));
						column.Append(webpartHtml);
					} else {
						TzSPWebPart sourceWebPart;
						if (targetToSourceWebParts.TryGetValue(destinationPartToAdd, out sourceWebPart)) {
							mapUniqueIdToDestinationUniqueId.Add(sourceWebPart.UniqueId, destinationPartToAdd.UniqueID);
						}
					}
					LogHelper.WriteInfoLog("Web part \"{0}\" successfully imported.", new object[] { destinationPartToAdd.Title });
				} catch (Exception ex) {
					Exception error = ex;
					// An exception thrown through reflection wraps the real one, so the inner
					// exception is the one logged. The commit error text still uses the outer
					// message.
					if (error is System.Reflection.TargetInvocationException) {
						error = error.InnerException;
					}

					TzSPWebPart missingWebPart;
					// A part with a known source part is marked not committed, so the failure
					// follows the source part. A part without one is only logged.
					if (targetToSourceWebParts.TryGetValue(destinationPartToAdd, out missingWebPart)) {

						string errorText = string.Format(ReceiverLabels.WpNotImportMarker, missingWebPart.Title, missingWebPart.Type,
														 missingWebPart.Assembly, this.contentPageUrl);
						LogHelper.WriteInfoLog(errorText, new object[] { error });

						missingWebPart.Committed = false;
						missingWebPart.CommitError = errorText + ex.Message;
					} else {
						LogHelper.WriteInfoLog(string.Format(ReceiverLabels.WpNotFoundMarker, destinationPartToAdd.Title, contentPageUrl), new object[] { error });
					}
				}
			}
			// Rewriting the column runs only when at least one part was mapped, so on the
			// delete-marker path the column is returned as built. A failed rewrite is logged and
			// the unchanged column is kept.
			try {
				if (mapUniqueIdToDestinationUniqueId.Count > 0) {
					column = new StringBuilder(webPartContentBuilder.ModifyContent(column.ToString(), mapUniqueIdToDestinationUniqueId));
					LogHelper.WriteInfoLog(ReceiverLabels.WebPartsContentMarker, new object[] { contentPageUrl });
				}
			} catch (Exception ex) {
				LogHelper.WriteInfoLog(string.Format(ReceiverLabels.WebPartsContentResolveMarker, contentPageUrl), new object[] { ex });
			}
			// The web opened above is released on every path that reaches here. An exception
			// thrown outside the guarded blocks would skip it.
			SharePointUtils.DisposeWeb(contentWeb);
			return column;
		}

		/// <summary>
		/// Adds the existing content.
		/// </summary>
		/// <param name="column">The column.</param>
		public void AddExistingContent(StringBuilder column) {
			if (!string.IsNullOrEmpty(existingContent)) {
				column.Append(existingContent);
			}
		}

		/// <summary>
		/// Appends the content.
		/// </summary>
		/// <param name="content">The content.</param>
		public void AppendContent(StringBuilder content) {
			this.content.Append(content);
		}

		/// <summary>
		/// Web part storage key into aspnetform object id.
		/// </summary>
		/// <param name="storageKey">The storage key.</param>
		/// <returns></returns>
		public string StorageKeyToId(Guid storageKey) {
			if (!Guid.Empty.Equals(storageKey)) {
				// For example, a key of 1b4e28ba-2fa1-11d2-883f-0016d3cca427 gives
				// "wp_TzWebPart1b4e28ba_2fa1_11d2_883f_0016d3cca427". Dashes become underscores to
				// form the id.
				return "wp_TzWebPart" + storageKey.ToString().Replace('-', '_');
			}
			// An empty GUID yields an empty id. AddWebPart never passes one, since Guid.NewGuid is
			// used there.
			return string.Empty;
		}

		/// <summary>
		/// Header Web Parts.
		/// Key - Web Part
		/// Value - Is Visible
		/// </summary>
		/// <value>The header web parts.</value>
		public Dictionary<WebPart, bool> HeaderWebParts {
			get { return headerWebParts; }
			set { headerWebParts = value; }
		}

		/// <summary>
		/// Left Web Parts.
		/// Key - Web Part
		/// Value - Is Visible
		/// </summary>
		/// <value>The left web parts.</value>
		public Dictionary<WebPart, bool> LeftWebParts {
			get { return leftWebParts; }
			set { leftWebParts = value; }
		}

		/// <summary>
		/// Right Web Parts.
		/// Key - Web Part
		/// Value - Is Visible
		/// </summary>
		/// <value>The right web parts.</value>
		public Dictionary<WebPart, bool> RightWebParts {
			get { return rightWebParts; }
			set { rightWebParts = value; }
		}

		/// <summary>
		/// Center Web Parts.
		/// Key - Web Part
		/// Value - Is Visible
		/// </summary>
		/// <value>The center web parts.</value>
		public Dictionary<WebPart, bool> CenterWebParts {
			get { return centerWebParts; }
			set { centerWebParts = value; }
		}

		/// <summary>
		/// Footer Web Parts.
		/// Key - Web Part
		/// Value - Is Visible
		/// </summary>
		/// <value>The footer web parts.</value>
		public Dictionary<WebPart, bool> FooterWebParts {
			get { return footerWebParts; }
			set { footerWebParts = value; }
		}


		public void Dispose() {
			if (webPartManager != null) {
				// The manager's web is disposed before the manager itself, and the field is
				// cleared so a second Dispose does nothing.
				webPartManager.Web.Dispose();
				webPartManager.Dispose();
				webPartManager = null;
			}
			if (targetToSourceWebParts != null) {
				targetToSourceWebParts.Clear();
				targetToSourceWebParts = null;
			}
			content = null;
			if (headerWebParts != null) {
				headerWebParts.Clear();
				headerWebParts = null;
			}
			if (leftWebParts != null) {
				leftWebParts.Clear();
				leftWebParts = null;
			}
			if (rightWebParts != null) {
				rightWebParts.Clear();
				rightWebParts = null;
			}
			if (centerWebParts != null) {
				centerWebParts.Clear();
				centerWebParts = null;
			}
			if (footerWebParts != null) {
				footerWebParts.Clear();
				footerWebParts = null;
			}
		}
	}
}
