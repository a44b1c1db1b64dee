/*
 * Converts a list-view web part for a target site. FixWebPart copies every property except five
 * view and list properties, maps the web part ID and the list reference through WebPartUtilities,
 * and lets FixView choose or create a view in the target list. FixView stores the ID of any view
 * it creates in TempViewGuid. PostFixWebPartProperties runs later on the same instance with a
 * PageContext: it deletes that temporary view, loads the source view XML, prunes and adjusts it,
 * and writes it into the web part's own SPView, which it reaches through non-public members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{	
	public class ListViewWebPartFixer: BaseWebPartFixer	
	{
		/// <summary>
		/// Set only when FixView adds a view. Zero means no temporary view exists for
		/// PostFixWebPartProperties to delete.
		/// </summary>
		Guid _tempViewGuid;

		public Guid TempViewGuid
		{
			get { return _tempViewGuid; }
			set { _tempViewGuid = value; }
		}

		/// <summary>
		/// These properties are skipped by the bulk copy. Resources 65677, 65681 and 65990 are read
		/// or set explicitly further down.
		/// </summary>
		private static readonly IList<string> WebpartPropPropertyExcludes = new List<string>()
																						{
                                                                                            global::StringResolver.GetString(65677),
                                                                                            global::StringResolver.GetString(65990),
                                                                                            global::StringResolver.GetString(78947),
                                                                                            global::StringResolver.GetString(78956),
                                                                                            global::StringResolver.GetString(65681)
    	};

		public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
		{
			CopyAllProperties(sourceWebPart, targetWebPart, WebpartPropPropertyExcludes);
			FixCommonProperties(context, sourceWebPart, targetWebPart);

			Guid webpartId = Guid.Empty;
			string webpartIdProp = string.Empty;
		    // A missing or non-GUID value throws here, and the exception is swallowed, so
		    // webpartId stays Guid.Empty and the ID mapping below is skipped.
		    try
		    {
		        webpartIdProp = sourceWebPart.GetPropertyValue(global::StringResolver.GetString(58312));
		        webpartId = new Guid(webpartIdProp);
		    }
            catch { }
			if (webpartId != Guid.Empty)
			{					
				webpartIdProp = webpartId.ToString(global::StringResolver.GetString(5347)).ToUpper();
				string correspondingWebpartId;
				// The mapped ID is written even when resolution fails, and then the property is
				// reported as unresolved.
				bool correspondingWebpartIdFound = global::WebPartUtilities.TryResolveRawUrl(webpartIdProp, global::StringResolver.GetString(78881), out correspondingWebpartId);
				BaseWebPartFixer.SetWebPartProperty(global::StringResolver.GetString(58312), correspondingWebpartId, targetWebPart);
				if (!correspondingWebpartIdFound)
				{
					BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, global::StringResolver.GetString(58312));
				}
			}

			string correspondingListProperty = sourceWebPart.GetPropertyValue(global::StringResolver.GetString(81559));
			if (!string.IsNullOrEmpty(correspondingListProperty))
			{
				string listProperty;
				bool webpartListFound = global::WebPartUtilities.TryResolveRawLinkUrl(correspondingListProperty, global::StringResolver.GetString(78881), out listProperty);

				// As with the ID, the resolved value is stored whether or not the lookup
				// succeeded. Only success leads on to view matching.
				BaseWebPartFixer.SetWebPartProperty(global::StringResolver.GetString(81559), listProperty, targetWebPart);
				if (webpartListFound)
				{
					string viewProp = string.Empty;
					// Resource 65677 is preferred, and 65681 is used only when the first field is
					// absent.
					if (sourceWebPart.Fields.Contains(global::StringResolver.GetString(65677)))
					{
						viewProp = sourceWebPart.GetPropertyValue(global::StringResolver.GetString(65677));
					}
					else if (sourceWebPart.Fields.Contains(global::StringResolver.GetString(65681)))
					{
						viewProp = sourceWebPart.GetPropertyValue(global::StringResolver.GetString(65681));
					}

					if (!string.IsNullOrEmpty(viewProp))
					{
						// The source assembly name is passed so that FixView can relax type
						// matching for certain sources.
						FixView(context, viewProp, new Guid(listProperty), targetWebPart, sourceWebPart.Assembly);
					}
				}
				else
				{
					BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, global::StringResolver.GetString(81559));
				}
			}
		}

		public override void PostFixWebPartProperties(IContext context, TzSPWebPart srcWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
		{
			PageContext ctx = context as PageContext;
			// Without a page context there is no web to open the list from, so nothing is done.
			if (ctx == null)
				return;

			// Every failure below is logged with the web part title and is not rethrown, so one
			// bad part does not stop the others.
			try
			{
				IUtilities utilities = DataUtils.GetIOC<IUtilities>();
				string listName = utilities.ListNameFromWebPart(srcWebPart, targetWebPart);
				SPList spList = ctx.Web.Lists[new Guid(listName)];
				// The temporary view from FixView is removed before the real view is rewritten.
				if (TempViewGuid != Guid.Empty)
				{
					spList.Views.Delete(TempViewGuid);
				}

				XmlDocument xmlDoc = new XmlDocument();
				// The source type decides which property holds the view XML, so this choice must
				// agree with the one made in FixWebPart.
				if (string.Compare(srcWebPart.Type, global::StringResolver.GetString(11168), StringComparison.InvariantCulture) == 0)
				{
					xmlDoc.LoadXml(srcWebPart.GetPropertyValue(global::StringResolver.GetString(65681)));
				}
				else
				{
					xmlDoc.LoadXml(srcWebPart.GetPropertyValue(global::StringResolver.GetString(65677)));
				}

				XmlNode viewNode = xmlDoc.FirstChild;
				// A root view element with no content leaves the target view unchanged.
				if (string.IsNullOrEmpty(viewNode.InnerXml))
					return;

				SPView spView;
				try
				{
					// The view is resolved in three steps. First a non-public property is read. If
					// that throws, a non-public method is invoked and then a non-public field is
					// read. The last resort looks the view up in the list by TargetViewId.
					spView = targetWebPart.GetType().GetProperty(global::StringResolver.GetString(40989), BindingFlags.Instance | BindingFlags.NonPublic).GetValue(targetWebPart, null) as SPView;
				}
				catch
				{
					try
					{
						MethodInfo ensureViewMethod = targetWebPart.GetType().GetMethod(global::StringResolver.GetString(65763), BindingFlags.Instance | BindingFlags.NonPublic);
						object[] parameters = new object[0];
						ensureViewMethod.Invoke(targetWebPart, parameters);
						spView = targetWebPart.GetType().GetField(global::StringResolver.GetString(65768), BindingFlags.Instance | BindingFlags.NonPublic).GetValue(targetWebPart) as SPView;
					}
					catch
					{
						spView = spList.Views[new Guid(utilities.TargetViewId(srcWebPart, targetWebPart))];
					}
				}

				spView.GetType().InvokeMember(global::StringResolver.GetString(65779), BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, spView, null);
				// This non-public XML node is the live definition that is overwritten below and
				// saved by Update.
				XmlNode targetViewNode = spView.GetType().GetProperty(global::StringResolver.GetString(65736), BindingFlags.Instance | BindingFlags.NonPublic).GetValue(spView, null) as XmlNode;
				if (targetViewNode == null)
					return;

				XmlNode viewFieldsNode = viewNode.SelectSingleNode(global::StringResolver.GetString(65747));
				// The source view's field list is edited in place: fields are renamed by title and
				// dropped when the target list lacks them.
				FixViewWithCustomJsToListViewWebPart(ctx, spList, viewFieldsNode);

				// Failures in the inner-view fixer are logged on their own, so the field changes
				// made above are still copied.
				try
				{
					XmlNode innerViewNode = viewNode.SelectSingleNode(global::StringResolver.GetString(65842));
					FixViewWithDefaultJs(ctx, spList, xmlDoc, innerViewNode, spView);
				}
				catch (Exception ex)
				{
					global::LogHelper.WriteInfoLog(global::StringResolver.GetString(65812), new object[] { targetWebPart.Title, ex });
				}

				// The whole source view body, after both fixers have edited it, replaces the
				// target view's body.
				targetViewNode.InnerXml = viewNode.InnerXml;
				spView.Update();
			}
			catch (Exception ex)
			{
				global::LogHelper.WriteInfoLog(global::StringResolver.GetString(65864), new object[] { targetWebPart.Title, ex });
			}
		}

		private void FixView(IContext context, string viewProperty, Guid list, System.Web.UI.WebControls.WebParts.WebPart targetWebPart, string sourceAssembly)
		{
		    IUtilities utilities = null;
		    // Null when the source view has no resource 65928 attribute, so it never equals
		    // defaultBaseViewId.
		    int? sourceBasedOnId = null;
	        int defaultBaseViewId = 2003;
			 try
			    {
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.LoadXml(viewProperty);
            
					XmlNode innerViewNode = xmlDoc.FirstChild;
				    // A missing type attribute defaults to Html, and a missing base view attribute
				    // defaults to 0.
				    SPViewCollection.SPViewType viewType = innerViewNode.Attributes[global::StringResolver.GetString(8260)] == null
				                                    	? SPViewCollection.SPViewType.Html
				                                    	: SPViewCollection.StringToSPViewType(innerViewNode.Attributes[global::StringResolver.GetString(8260)].Value);
			        int baseViewId = innerViewNode.Attributes[global::StringResolver.GetString(65923)] == null ? 0 : Convert.ToInt32(innerViewNode.Attributes[global::StringResolver.GetString(65923)].Value); 
                    sourceBasedOnId =  innerViewNode.Attributes[global::StringResolver.GetString(65928)] != null ? (int?)Convert.ToInt32(innerViewNode.Attributes[global::StringResolver.GetString(65928)].Value) : null;
				    
                    PageContext ctx = context as PageContext;
				    if (ctx == null)
				        return;
				    SPList spList = ctx.Web.Lists[list];

				    utilities = DataUtils.GetIOC<IUtilities>();
				    // A base view ID of 0 or less goes on only when the utilities allow it for
				    // this list template.
				    if (baseViewId <= 0 && !utilities.HandleDefaultViewConflict((int)spList.BaseTemplate))
				        return;

				    bool matchingViewFound = false;
				    // Type matching is skipped when the source value equals 2003 and the base view
				    // ID is not 1, or for assemblies whose name contains resource 66016. For
				    // example, 2003 with base view ID 1 still checks the type.
				    bool ignoreViewType = sourceBasedOnId == defaultBaseViewId && !(baseViewId == 1);
                    if (sourceAssembly.Contains(global::StringResolver.GetString(66016)))
				        ignoreViewType = true;
				    // The first visible view with the same BaseViewID wins. For example,
				    // baseViewId 1 matches views whose BaseViewID string is "1".
				    foreach (SPView matchingView in spList.Views)
				    {
                        if (matchingView.Hidden || !(matchingView.BaseViewID == baseViewId.ToString()))
                            continue;

				        if (!ignoreViewType)
				        {
				            if (!String.Equals(matchingView.Type, viewType.ToString(), StringComparison.CurrentCultureIgnoreCase))
				                continue;
				        }
				        // In discussion boards, a view must also have a content type ID with the
				        // prefix from resource 66047.
				        if (spList.BaseTemplate == SPListTemplateType.DiscussionBoard && !matchingView.ContentTypeId.ToString().StartsWith(global::StringResolver.GetString(66047)))
				            continue;


				        // The view ID is written in the same upper-cased format as the web part ID
				        // in FixWebPart.
				        BaseWebPartFixer.SetWebPartProperty(global::StringResolver.GetString(65990), matchingView.ID.ToString(global::StringResolver.GetString(5347)).ToUpper(), targetWebPart);
				        matchingViewFound = true;
				        break;
				    }

				    if (matchingViewFound)
				        return;
           
				
				    // When nothing matches, a view of the same type is added with no fields, no
				    // query, row limit 0, no paging, not default and not personal.
				    SPView spView =
				        spList.Views.Add(global::StringResolver.GetString(65997) + viewType.ToString(), null, null, 0, false,
				                         false, viewType, false);
				    BaseWebPartFixer.SetWebPartProperty(global::StringResolver.GetString(65990), spView.ID.ToString(global::StringResolver.GetString(5347)).ToUpper(), targetWebPart);
				    // The view is remembered so that PostFixWebPartProperties deletes it again.
				    TempViewGuid = spView.ID;
			    }
			    catch (Exception ex)
			    {
			        // On failure the property is left as it is and TempViewGuid is not set.
			        global::LogHelper.WriteInfoLog(global::StringResolver.GetString(66001), new object[] { targetWebPart.Title, ex });
			    }
		}

		private static void FixViewWithCustomJsToListViewWebPart(PageContext ctx, SPList list, XmlNode viewNode)
		{
			try
			{
				
				CalneNia.SPS2003BaseListSourceXmlGenerator spListSourceXmlGenerator =
					global::SharePointUtils.GetBaseListGenerator(ctx.Web, list);
				// Without a generator there is no mapping to consult, so the view fields stay
				// untouched and the list title, ID and web URL are logged.
				if (spListSourceXmlGenerator == null)
				{
					global::LogHelper.WriteInfoLog(global::StringResolver.GetString(67073), new object[] { list.Title, list.ID, ctx.Web.Url });
					return;
				} 

				XmlDocument doc = new XmlDocument();
				// The mapping XML is searched below for one entry per view field.
				doc.LoadXml(spListSourceXmlGenerator.RelatedPropertyMapping);
				XmlAttribute sourceTitle;
				XmlAttribute sourceName;
				// The children are copied into a list first, because removing nodes from the live
				// ChildNodes while looping over it would skip siblings.
				foreach (XmlNode viewFields in new List<XmlNode>(viewNode.ChildNodes.Cast<XmlNode>()))
				{
					// The XPath is built as prefix + field name + suffix. A child without the name
					// attribute throws, and the catch leaves the remaining fields as they are.
					XmlNode viewFieldRelatedInfo = doc.SelectSingleNode(global::StringResolver.GetString(76844) + viewFields.Attributes[global::StringResolver.GetString(12805)].Value + global::StringResolver.GetString(2895));
					if (viewFieldRelatedInfo != null)
					{
						sourceName = viewFieldRelatedInfo.Attributes[global::StringResolver.GetString(2933)];
						sourceTitle = viewFieldRelatedInfo.Attributes[global::StringResolver.GetString(2924)];
						// A field is renamed only when the mapping has both attributes and they
						// differ case-insensitively. The title value then replaces the field name.
						if (sourceName != null && sourceTitle != null && !string.Equals(sourceName.Value, sourceTitle.Value, StringComparison.CurrentCultureIgnoreCase))
						{
							viewFields.Attributes[global::StringResolver.GetString(12805)].Value = sourceTitle.Value;
						}
					}

					// The check uses the possibly renamed name. Fields unknown to the target list
					// are removed from the view.
					if (list.Fields.ContainsField(viewFields.Attributes[global::StringResolver.GetString(12805)].Value))
						continue;

					viewFields.ParentNode.RemoveChild(viewFields);
				}
			}
			catch (Exception ex)
			{
				global::LogHelper.WriteInfoLog(global::StringResolver.GetString(67152), new object[] {list.Title, ctx.Web.Url, ex});
			}
		}

		private static void FixViewWithDefaultJs(PageContext ctx, SPList list, XmlDocument doc, XmlNode viewNode, SPView spView)
		{
			// Only reassigned inside the second type branch below.
			SPListTemplateType templateType = 0;
			try
			{
				
				CalneNia.SPS2003BaseListSourceXmlGenerator spListSourceXmlGenerator =
					global::SharePointUtils.GetBaseListGenerator(ctx.Web, list);
				// Both variables refer to the same generator.
				CalneNia.SPS2003BaseListSourceXmlGenerator spListSourceXmlGenerator1 =
					spListSourceXmlGenerator;
            
				// Sources with store type resource 1635 keep their inner view unchanged.
				if (spListSourceXmlGenerator1 != null && string.Compare(spListSourceXmlGenerator1.SourceInfoStoreType, global::StringResolver.GetString(1635), StringComparison.InvariantCultureIgnoreCase) == 0)
					return;
                
				// A view node without the type attribute throws here, and the catch logs it.
				string type = viewNode.Attributes[global::StringResolver.GetString(8260)].Value;
                if (!string.IsNullOrEmpty(type) && String.Compare(type, global::StringResolver.GetString(67324), true) == 0)
				{
					if (spListSourceXmlGenerator == null)
					{
						global::LogHelper.WriteInfoLog(global::StringResolver.GetString(67267), new object[] { list.Title, ctx.Web.Url });
						return;
					}
					else if (String.Compare(spListSourceXmlGenerator.SourceInfoStoreType, global::StringResolver.GetString(13325), true) == 0)
					{
						Version farmVersion = Microsoft.SharePoint.Administration.SPFarm.Local.BuildVersion;
						// The extra attribute is added only when the local farm's build has major
						// version 14.
						if (farmVersion != null && farmVersion.Major == 14)
						{
							XmlAttribute attribute = doc.CreateAttribute(global::StringResolver.GetString(67447));
							viewNode.Attributes.Append(attribute);
							viewNode.Attributes[global::StringResolver.GetString(67447)].Value = global::StringResolver.GetString(41118);
						}
					}
				}

				// This check is separate from the one above, so a single type can meet both.
				if (String.Compare(type, global::StringResolver.GetString(67452), true, System.Globalization.CultureInfo.InvariantCulture) == 0)
				{

					XmlAttribute ajaxAttribute = viewNode.OwnerDocument.CreateAttribute(global::StringResolver.GetString(67395));
					ajaxAttribute.Value = global::StringResolver.GetString(67402);
					viewNode.Attributes.Append(ajaxAttribute);

					templateType = spView.ParentList.BaseTemplate;
					String strTemplateType;
					// Several templates share the value of resource 67516, which is also the
					// default.
					switch (templateType)
					{
						case SPListTemplateType.GenericList:
							strTemplateType = global::StringResolver.GetString(67516);
							break;
						case SPListTemplateType.DocumentLibrary:
							strTemplateType = global::StringResolver.GetString(67463);
							break;
						case SPListTemplateType.Survey:
							strTemplateType = global::StringResolver.GetString(67516);
							break;
						case SPListTemplateType.Links:
							strTemplateType = global::StringResolver.GetString(67505);
							break;
						case SPListTemplateType.Announcements:
							strTemplateType = global::StringResolver.GetString(67412);
							break;
						case SPListTemplateType.Contacts:
							strTemplateType = global::StringResolver.GetString(67516);
							break;
						case SPListTemplateType.Events:
							strTemplateType = global::StringResolver.GetString(67495);
							break;
						case SPListTemplateType.Tasks:
							strTemplateType = global::StringResolver.GetString(67489);
							break;
						case SPListTemplateType.DiscussionBoard:
							strTemplateType = global::StringResolver.GetString(67500);
							break;
                        default:
							strTemplateType = global::StringResolver.GetString(67516);
							break;
					}
					// Any list whose base type is document library overrides the template switch.
					if (spView.ParentList.BaseType == SPBaseType.DocumentLibrary)
					{
						strTemplateType = global::StringResolver.GetString(67463);
					}
					// The inner XML of the view node is replaced entirely with prefix + template
					// string + suffix.
					viewNode.InnerXml = global::StringResolver.GetString(67470) + strTemplateType +
										global::StringResolver.GetString(68103);
				}
			}
			catch (Exception ex)
			{
				global::LogHelper.WriteInfoLog(global::StringResolver.GetString(68326), new object[]
													{   list.Title, 
                                                        ctx.Web.Url, 
                                                        ex
													});
			}

		}

	}
}
