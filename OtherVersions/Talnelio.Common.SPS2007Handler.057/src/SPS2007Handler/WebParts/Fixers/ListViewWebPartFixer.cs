/*
 * Copies a list-view web part's properties to the target, except a set of conditional ones, and
 * resolves its view and list GUID references through FixerRegistry. It then picks a matching view
 * on the target list for the view-id property, or adds a new view and keeps its ID in
 * TempViewGuid. PostFixWebPartProperties later deletes that view and reaches the web part's
 * internal SPView by reflection. It keeps only the source columns whose fields the list has,
 * adjusts attributes that depend on the view type, and saves the result with Update. FixWebPart
 * must therefore run before PostFixWebPartProperties on the same instance, or the added view is
 * never deleted.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls.WebParts;
using Talnelio.Common.SPS2003Handler;
using System.Globalization;
using CalneNia;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
	public class ListViewWebPartFixer : BaseWebPartFixer
	{
		/// <summary>
		/// These names are handed to CopyAllProperties. The first and last are the two candidate
		/// sources of view XML read later, and the second is the view-id property that FixColumns
		/// sets.
		/// </summary>
		private static readonly IList<string> ConditionalProperties = new List<string>
		{
			(global::StringTable.Get(88122)),
			(global::StringTable.Get(89971)),
			(global::StringTable.Get(93328)),
			(global::StringTable.Get(93337)),
			(global::StringTable.Get(88110)),
		};

		/// <summary>
		/// FixColumns sets this when it adds a view, and PostFixWebPartProperties deletes that
		/// view. Guid.Empty means no view was added.
		/// </summary>
		Guid _tempViewGuid = Guid.Empty;


		public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
		{
			CopyAllProperties(sourceWebPart, targetWebPart, ConditionalProperties);
			FixCommonProperties(context, sourceWebPart, targetWebPart);
			string vgStr;
			var vg = Guid.Empty;
			// A missing property or malformed GUID text throws, and the throw is swallowed here.
			// That leaves vg empty, so view resolution is skipped.
			try
			{
				vgStr = sourceWebPart.GetPropertyValue((global::StringTable.Get(47461)));
				vg = new Guid(vgStr);
			}
			catch
			{

			}

			string resolvedEntityUrl;
			if (vg != Guid.Empty)
			{
				// The GUID is re-rendered in a fixed format and upper-cased before lookup, so it
				// does not matter how the source text was written.
				vgStr = vg.ToString(global::StringTable.Get(19506)).ToUpper();
				var resolved = global::FixerRegistry.ResolveViewReference(vgStr, (global::StringTable.Get(93534)), out resolvedEntityUrl);
				SetWebPartProperty((global::StringTable.Get(47461)), resolvedEntityUrl, targetWebPart);
				if (!resolved)
				{
					ReportNonResolvedProperty(context, targetWebPart, (global::StringTable.Get(47461)));
				}
			}

			// An empty list ID ends the method. A failed resolution also returns, because the
			// column step below parses the resolved value as the target list GUID.
			var listIdStr = sourceWebPart.GetPropertyValue((global::StringTable.Get(87588)));
			if (string.IsNullOrEmpty(listIdStr)) return;
			var res = global::FixerRegistry.ResolveListReference(listIdStr, global::StringTable.Get(93534), out resolvedEntityUrl);
			SetWebPartProperty((global::StringTable.Get(87588)), resolvedEntityUrl, targetWebPart);
			if (!res)
			{
				ReportNonResolvedProperty(context, targetWebPart, (global::StringTable.Get(87588)));
				return;
			}

			// The first property wins; the second is read only when the first field is absent.
			var value = string.Empty;
			if (sourceWebPart.Fields.Contains(global::StringTable.Get(88122)))
			{
				value = sourceWebPart.GetPropertyValue((global::StringTable.Get(88122)));
			}
			else if (sourceWebPart.Fields.Contains((global::StringTable.Get(88110))))
			{
				value = sourceWebPart.GetPropertyValue((global::StringTable.Get(88110)));
			}
			if (!string.IsNullOrEmpty(value))
			{
				FixColumns(context, value, new Guid(resolvedEntityUrl), targetWebPart, sourceWebPart.Assembly);
			}
		}

		public override void PostFixWebPartProperties(IContext context, TzSPWebPart srcWebPart, WebPart targetWebPart)
		{
			var pageObjectsFixCtx = context as PageContext;
			if (pageObjectsFixCtx == null) return;//there is no sense to handle when there is no current page
			try
			{
				// IUtilities supplies the target list ID, which must parse as a GUID.
				var uti = DataUtils.GetIOC<IUtilities>();
				var tmpListId = uti.ListNameFromWebPart(srcWebPart, targetWebPart);
				var list = pageObjectsFixCtx.Web.Lists[new Guid(tmpListId)];
				// This deletes the view that FixColumns added. TempViewGuid is not cleared
				// afterwards.
				if (TempViewGuid != Guid.Empty)
					list.Views.Delete(TempViewGuid);
				XmlDocument xd;
				MethodInfo webPartDspMethod = null;
				object[] webPartDspInvokeParameters;
				xd = new XmlDocument { XmlResolver = null };
				// A matching source type reads view XML from the second candidate property, and
				// any other type reads the first. Empty or malformed XML throws, and the outer
				// catch logs it.
				if (string.Compare(srcWebPart.Type, (global::StringTable.Get(32499)), StringComparison.InvariantCulture) == 0)
				{
					xd.LoadXml(srcWebPart.GetPropertyValue((global::StringTable.Get(88110))));
				}
				else
				{
					xd.LoadXml(srcWebPart.GetPropertyValue((global::StringTable.Get(88122))));
				}
				var xmlNode = xd.FirstChild;
				// A root with no inner content leaves the view unchanged.
				if (string.IsNullOrEmpty(xmlNode.InnerXml)) return;
				SPView webPartViewObj;
				// The internal view is sought three ways in turn. First a non-public property is
				// read. Then a non-public method is invoked and a non-public field is read. Last,
				// the view is looked up on the list by the ID from IUtilities.TargetViewId.
				try
				{
					webPartViewObj = targetWebPart.GetType().GetProperty((global::StringTable.Get(63642)), BindingFlags.Instance | BindingFlags.NonPublic).GetValue(targetWebPart, null) as SPView;
				}
				catch
				{
					try
					{
						webPartDspInvokeParameters = new object[]
						{
						};
						webPartDspMethod = targetWebPart.GetType().GetMethod((global::StringTable.Get(88080)), BindingFlags.Instance | BindingFlags.NonPublic);
						webPartDspMethod.Invoke(targetWebPart, webPartDspInvokeParameters);
						webPartViewObj = targetWebPart.GetType()
							.GetField((global::StringTable.Get(88069)), BindingFlags.Instance | BindingFlags.NonPublic)
							.GetValue(targetWebPart) as SPView;
					}
					catch
					{
						webPartViewObj = list.Views[new Guid(uti.TargetViewId(srcWebPart, targetWebPart))];
					}
				}
				// A non-public method is invoked on the view before its internal column node is
				// read.
				webPartViewObj.GetType().InvokeMember((global::StringTable.Get(88064)),
					BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, webPartViewObj, null);

				var firtstColsXmlNode =
					webPartViewObj.GetType()
						.GetProperty((global::StringTable.Get(88165)), BindingFlags.Instance | BindingFlags.NonPublic)
						.GetValue(webPartViewObj, null) as XmlNode;
				if (firtstColsXmlNode == null) return;

				// Column nodes are edited in place inside xd, so the corrected names are carried
				// by the inner XML that is copied at the end.
				var newColumnNodeList = xmlNode.SelectSingleNode((global::StringTable.Get(88160)));
				BuildProperColumnNameArray(pageObjectsFixCtx, list, newColumnNodeList);
				// Failures here are logged separately, so the columns are still copied and the
				// view is still updated.
				try
				{
					var viewTypeNode = xmlNode.SelectSingleNode((global::StringTable.Get(88143)));
					FixTempColumnsAndViewFields(pageObjectsFixCtx, list, xd, viewTypeNode, webPartViewObj);
				}
				catch (Exception ex)
				{
					global::LogHelper.LogInfo((global::StringTable.Get(90017)), new object[] { targetWebPart.Title, ex });
				}
				// The view's internal node takes the whole edited inner XML of the source root,
				// and Update saves it.
				firtstColsXmlNode.InnerXml = xmlNode.InnerXml;

				webPartViewObj.Update();
			}
			catch (Exception ex)
			{
				global::LogHelper.LogInfo((global::StringTable.Get(90085)), new object[] { targetWebPart.Title, ex });
			}
		}

		/// <summary>
		/// The first non-hidden list view with the same BaseViewID becomes the web part's view. It
		/// must also match the view type unless creation is forced, and on discussion boards its
		/// content type ID must start with a fixed prefix. If no view matches, a new one is added
		/// and recorded in TempViewGuid.
		/// </summary>
		private void FixColumns(IContext context, string value, Guid listId, WebPart wp, string sourceAssembly)
		{
			try
			{
				var xmlDoc = new XmlDocument { XmlResolver = null };
				xmlDoc.LoadXml(value);

				var xmlNode = xmlDoc.FirstChild;

				// Without a type attribute the view type is Html. A missing base view ID means 0,
				// and a missing row limit means null.
				var vt = SPViewCollection.SPViewType.Html;
				if (xmlNode.Attributes[(global::StringTable.Get(30179))] != null)
				{
					vt = SPViewCollection.StringToSPViewType(xmlNode.Attributes[(global::StringTable.Get(30179))].Value);
				}

				var baseViewId = xmlNode.Attributes[(global::StringTable.Get(89904))] == null ? 0 : Convert.ToInt32(xmlNode.Attributes[(global::StringTable.Get(89904))].Value);

				int? rowLimit = null;
				if (xmlNode.Attributes[(global::StringTable.Get(89893))] != null)
				{
					rowLimit = Convert.ToInt32(xmlNode.Attributes[(global::StringTable.Get(89893))].Value);
				}

				var pageObjecsCreationCtx = context as PageContext;
				if (pageObjecsCreationCtx == null) return;
				var list = pageObjecsCreationCtx.Web.Lists[listId];
				var utili = DataUtils.GetIOC<IUtilities>();
				// A base view ID of 0 or less ends here, unless IUtilities accepts the list's
				// template.
				if (baseViewId <= 0 && !utili.HandleDefaultViewConflict((int) list.BaseTemplate))
				{
					return;
				}

				// For example, row limit 2003 with base view 5 gives true. Row limit 2003 with
				// base view 1, or any other row limit, gives false unless the assembly check sets
				// it. When true, the loop skips the view-type check.
				var createIfNotExist = rowLimit == 2003 && baseViewId != 1;

				if (sourceAssembly.Contains((global::StringTable.Get(89885))))
				{
					createIfNotExist = true;
				}
				var viewFound = false;
				foreach (SPView vn in list.Views)
				{
					if (vn.Hidden) continue;
					// BaseViewID is compared as text, so base view 3 matches only "3".
					if (vn.BaseViewID != baseViewId.ToString()) continue;

					if (!createIfNotExist)
					{
						if (string.Equals(vn.Type, vt.ToString(), StringComparison.CurrentCultureIgnoreCase) == false)
							continue;
					}

					if (list.BaseTemplate == SPListTemplateType.DiscussionBoard)
					{
						var contentTypeId = vn.ContentTypeId;
						if (contentTypeId.ToString().StartsWith((global::StringTable.Get(89868))) == false)
							continue;
					}

					// The first matching view wins and the loop stops.
					SetWebPartProperty((global::StringTable.Get(89971)), vn.ID.ToString(global::StringTable.Get(19506)).ToUpper(), wp);
					viewFound = true;
					break;
				}

				if (viewFound) return;

				// The new view is named with a fixed prefix plus the type name. It has no fields
				// or query, a zero row limit, no paging, and is neither default nor personal.
				var spView = list.Views.Add((global::StringTable.Get(89978)) + vt.ToString(), null, null, 0u, false, false, vt, false);
				SetWebPartProperty((global::StringTable.Get(89971)), spView.ID.ToString(global::StringTable.Get(19506)).ToUpper(), wp);
				TempViewGuid = spView.ID;
			}
			catch (Exception ex)
			{
				// Errors are logged with the web part title and swallowed, and no temporary view
				// is recorded unless Add succeeded.
				global::LogHelper.LogInfo((global::StringTable.Get(89966)), new object[] { wp.Title, ex });
			}

		}

		/// <summary>
		/// Each column name is rewritten to the mapping's old-definition key when that key differs
		/// from the shadow key, ignoring case. Columns whose name is not a field of the list are
		/// removed.
		/// </summary>
		private static void BuildProperColumnNameArray(PageContext pageObjectsFixCtx, SPList list, XmlNode newColumnNodeList)
		{
			try
			{
				// Without a generator, no column is renamed or removed.
				var newFieldGenerator = global::SharePointUtils.GetListSourceGenerator(pageObjectsFixCtx.Web, list);
				if (newFieldGenerator == null)
				{
					global::LogHelper.LogInfo((global::StringTable.Get(89790)), new object[] { list.Title, list.ID, pageObjectsFixCtx.Web.Url });
					return;
				}
				var fieldIdFixesXmlDoc = new XmlDocument { XmlResolver = null };
				fieldIdFixesXmlDoc.LoadXml(
					newFieldGenerator.RelatedPropertyMapping
				);

				// ToList takes a snapshot of the children so that removing nodes does not disturb
				// the enumeration.
				foreach (XmlNode xmlNode in newColumnNodeList.ChildNodes.Cast<XmlNode>().ToList())
				{
					// The XPath embeds the column's name attribute between two fixed parts. A
					// column without that attribute throws, and the catch abandons all remaining
					// columns.
					var fieldIdFixNode =
						fieldIdFixesXmlDoc.SelectSingleNode((global::StringTable.Get(91481)) + xmlNode.Attributes[global::StringTable.Get(27289)].Value +
						                                    (global::StringTable.Get(16859)));

					if (fieldIdFixNode != null)
					{
						XmlAttribute oldDefKeyAttr = null;
						XmlAttribute shadowKeyAttr = null;

						if (fieldIdFixNode.Attributes[(global::StringTable.Get(16865))] != null)
							oldDefKeyAttr = fieldIdFixNode.Attributes[(global::StringTable.Get(16865))];

						if (fieldIdFixNode.Attributes[(global::StringTable.Get(16888))] != null)
							shadowKeyAttr = fieldIdFixNode.Attributes[(global::StringTable.Get(16888))];

						if (shadowKeyAttr != null && oldDefKeyAttr != null)
						{
							// Shadow key "Title" and old key "title" compare equal, so the name is
							// kept; any other difference replaces it with the old key.
							var ignoreKeyAttrCase = string.Compare(shadowKeyAttr.Value, oldDefKeyAttr.Value, true);
							if (ignoreKeyAttrCase != 0)
							{
								xmlNode.Attributes[global::StringTable.Get(27289)].Value = oldDefKeyAttr.Value;
							}
						}
					}
					// The check runs after any rename, so a renamed column survives only if the
					// list has the old key as a field.
					if (!list.Fields.ContainsField(xmlNode.Attributes[global::StringTable.Get(27289)].Value))
						xmlNode.ParentNode.RemoveChild(xmlNode);
				}
			}
			catch (Exception ex)
			{
				global::LogHelper.LogInfo((global::StringTable.Get(89837)), new object[] { list.Title, pageObjectsFixCtx.Web.Url, ex });
			}
		}

		/// <summary>
		/// The method returns at once for one generator store type. For one view type on a
		/// major-version-14 farm with another store type, it appends an extra attribute. For a
		/// second view type, it appends a pager attribute and replaces the node's content with a
		/// value chosen by list template.
		/// </summary>
		private static void FixTempColumnsAndViewFields(PageContext pageObjectsFixCtx, SPList list, XmlDocument sourceWebPartXmlDoc, XmlNode webpartProperyColumns, SPView tempView)
		{
			try
			{
				var newFieldGenerator = global::SharePointUtils.GetListSourceGenerator(pageObjectsFixCtx.Web, list);
				if (newFieldGenerator != null && string.Equals(newFieldGenerator.SourceInfoStoreType, (global::StringTable.Get(24319)), StringComparison.InvariantCultureIgnoreCase))
				{
					return;
				}
				// A missing view-type node or attribute throws here, and this method's own catch
				// logs it.
				var viewType = webpartProperyColumns.Attributes[global::StringTable.Get(30179)].Value;
				if (!string.IsNullOrEmpty(viewType))
				{
					if (string.Compare(viewType, (global::StringTable.Get(89609)), true) == 0)
					{
						if (newFieldGenerator == null)
						{
							global::LogHelper.LogInfo((global::StringTable.Get(89712)), new object[] { list.Title, pageObjectsFixCtx.Web.Url });
							return;
						}
						if (string.Compare(newFieldGenerator.SourceInfoStoreType, (global::StringTable.Get(27801)), true) == 0)
						{
							var version = SPFarm.Local.BuildVersion;
							if (version != null && version.Major == 14)
							{
								var viewTypeAttr = sourceWebPartXmlDoc.CreateAttribute((global::StringTable.Get(89476)));
								webpartProperyColumns.Attributes.Append(viewTypeAttr);
								webpartProperyColumns.Attributes[(global::StringTable.Get(89476))].Value = (global::StringTable.Get(63515));
							}
						}
					}
				}

				// This check runs whether or not the first branch applied.
				if (string.Compare(viewType, (global::StringTable.Get(89481)), true, CultureInfo.InvariantCulture) == 0)
				{
					var pagerAttr = webpartProperyColumns.OwnerDocument.CreateAttribute((global::StringTable.Get(89584)));
					pagerAttr.Value = (global::StringTable.Get(89575));
					webpartProperyColumns.Attributes.Append(pagerAttr);
					string pagerValue;
					// Templates not listed, including those named in the shared default group, all
					// use the default value.
					switch (tempView.ParentList.BaseTemplate)
					{
						case SPListTemplateType.DocumentLibrary:
							pagerValue = (global::StringTable.Get(89396));
							break;
						case SPListTemplateType.Links:
							pagerValue = (global::StringTable.Get(89550));
							break;
						case SPListTemplateType.Announcements:
							pagerValue = (global::StringTable.Get(89569));
							break;
						case SPListTemplateType.Events:
							pagerValue = (global::StringTable.Get(89556));
							break;
						case SPListTemplateType.Tasks:
							pagerValue = (global::StringTable.Get(89566));
							break;
						case SPListTemplateType.DiscussionBoard:
							pagerValue = (global::StringTable.Get(89561));
							break;
						case SPListTemplateType.GenericList:
						case SPListTemplateType.Survey:
						case SPListTemplateType.Contacts:
						default:
							pagerValue = (global::StringTable.Get(89545));
							break;
					}
					// A document-library base type overrides the template choice, so any library
					// gets the library value.
					if (tempView.ParentList.BaseType == SPBaseType.DocumentLibrary)
					{
						pagerValue = (global::StringTable.Get(89396));
					}
					// The node's children become a fixed prefix, the chosen value, and a fixed
					// suffix.
					webpartProperyColumns.InnerXml = (global::StringTable.Get(89403)) + pagerValue + (global::StringTable.Get(82612));
				}

			}
			catch (Exception ex)
			{
				global::LogHelper.LogInfo((global::StringTable.Get(82451)), new object[] { list.Title, pageObjectsFixCtx.Web.Url, ex });
			}
		}
		/// <summary>
		/// Setting this changes which view PostFixWebPartProperties deletes.
		/// </summary>
		public Guid TempViewGuid
		{
			get { return _tempViewGuid; }
			set { _tempViewGuid = value; }
		}
	}
}
