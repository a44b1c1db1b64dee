/*
 * Exposes WCF operations that act on the lists, list items and files of a SharePoint site: reading
 * item ids, content types, items, versions, attachments and the list collection, and creating,
 * deleting, checking out and checking in. Each operation opens an SPWeb from the caller's site URL
 * through DeployerHelpers, works on it, and disposes it in a finally block, so a web object lives
 * for one call only. Failures are logged through LogHelper and rethrown as
 * FaultException<ExceptionDetail> carrying the original message, so clients receive a SOAP fault.
 * The two list-creation operations run a static worker on a separate thread through ThreadHelper
 * and block until it ends. Several read operations build their answer as XML text with an
 * XmlTextWriter over a StringBuilder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Talnelio.Common.SPS2007LicenseService;
using Talnelio.Common.Threading;

namespace Talnelio.Common.SPS2007Handler
{
	public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
	{
		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public bool GetItemId(string siteUrl, string itemUrl, out string strItemId)
		{
			bool result = false;
			SPWeb web2 = null;
			try
			{
				web2 = DeployerHelpers.OpenWebByUrl(siteUrl);
				strItemId = string.Empty;
				if ((object)web2 != null)
				{
					SPFile file = web2.GetFile(itemUrl);
					if ((object)file != null)
					{
						// A file outside a list has no Item, so the URL is tried again as a list
						// item before giving up.
						if ((object)file.Item != null)
						{
							int num = file.Item.ID;
							strItemId = num.ToString();
							result = true;
						}
						else
						{
							SPListItem item2 = web2.GetListItem(itemUrl);
							if ((object)item2 != null)
							{
								int num = item2.ID;
								strItemId = num.ToString();
								result = true;
							}
							else
							{
								result = false;
							}
						}
					}
					else
					{
						result = false;
					}
				}
				else
				{
					result = false;
				}
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("Failed to get ItemId for source item {0}.", new object[] { itemUrl, ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				DeployerHelpers.DisposeWeb(web2);
			}
			return result;
		}
		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public string AddList(LicenseActionDetails actionDetails, string siteUrl, string listUrl, string listDescription, int listTemplateId, bool enableQuickLaunch)
		{
			try
			{
				{
					// The worker runs on a ThreadHelper thread with the arguments in the order of
					// AddListDelegate. ThrowException is called after the wait and before Output
					// is read, so a failure inside the worker reaches the catch below instead of
					// returning a null result.
					var withBlock = new ThreadHelper((Delegate)new AddListDelegate(CreateListWorker), new object[] { actionDetails, siteUrl, listUrl, listDescription, listTemplateId, enableQuickLaunch });
					withBlock.Start();
					withBlock.WaitForThread();
					withBlock.ThrowException();
					// The worker returns the new list's SchemaXml; the "as string" cast yields
					// null if Output holds anything else.
					return withBlock.Output as string;
				}
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("Failed to add list {0} to site {1}.", new object[] { listUrl, siteUrl, ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
		}
		/// <summary>
		/// Creates the list, then returns its schema XML. The license action is validated before
		/// anything is changed and performed only after the list exists, so a failed creation does
		/// not consume it.
		/// </summary>
		private static string CreateListWorker(LicenseActionDetails actionDetails, string siteUrl, string listUrl, string listDescription, int listTemplateId, bool enableQuickLaunch)
		{
			string result;
			Guid guid = default(Guid);
			string text = default(string);
			SPWeb web2 = null;
			try
			{
				LogHelper.LogInfo("AddList(siteUrl={0}, listName={1}).", new object[] { listUrl, siteUrl });
				ValidateLicenseAction(actionDetails);
				web2 = DeployerHelpers.OpenWebByUrl(siteUrl);
				// Web tokens in the description are resolved against the target web before it is
				// stored on the new list.
				listDescription = DeployerHelpers.ResolveWebTokens(listDescription, web2);
				guid = web2.Lists.Add(listUrl, listDescription, (SPListTemplateType)listTemplateId);
				// The returned GUID is turned into upper-case text with a format taken from
				// ResourceStrings, and that text is what GetListForWeb uses to look the list up
				// again.
				text = guid.ToString(ResourceStrings.GetString(842)).ToUpper();
				LogHelper.LogInfo("Set quick lunch to false to impove add list performace.", new object[0]);
				try
				{
					// An optional app setting gives a pause in milliseconds before the new list is
					// fetched. For example "500" sleeps half a second, while an empty value, "abc"
					// (parsed to -1) or "0" skips the sleep.
					string source = ConfigurationSettings.AppSettings[ResourceStrings.GetString(43200)];
					if (!(string.IsNullOrEmpty(source)))
					{
						int millisecondsTimeout = default(int);
						if (!(int.TryParse(source, out millisecondsTimeout)))
						{
							millisecondsTimeout = -1;
						}
						if (millisecondsTimeout > 0)
						{
							Thread.Sleep(millisecondsTimeout);
						}
					}
				}
				catch (Exception ex)
				{
					// A problem reading the setting is only logged; list creation continues
					// without the pause.
					LogHelper.LogInfo("Failed to get from configuration time period to sleep after add list.", new object[] { ex });
				}
				SPList list2 = GetListForWeb(web2, text, true, false);
				// Quick launch is set after creation and a failure here is only logged, so the
				// list is still returned and the license action still performed.
				try
				{
					list2.OnQuickLaunch = enableQuickLaunch;
					list2.Update();
				}
				catch (Exception ex)
				{
					LogHelper.LogInfo("failed to enable quick lunch.", new object[] { ex });
				}
				// Reached only when the list was created and fetched, since any earlier exception
				// jumps to the catch.
				PerformLicenseAction(actionDetails);
				result = list2.SchemaXml;
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("Failed to add list {0} to site {1}.", new object[] { listUrl, siteUrl, ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				DeployerHelpers.DisposeWeb(web2);
			}
			return result;
		}
		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public Dictionary<string, string> GetListContentTypesReferences(string siteUrl, string listName)
		{
			LogHelper.LogInfo("GetListContentTypesReferences(listName={0}).", new object[] { listName });
			SPWeb web2 = null;
			try
			{
				web2 = DeployerHelpers.OpenWebByUrl(siteUrl);
				// A null web is turned into an explicit error here so the caller gets a clear
				// message instead of a failure inside ResolveList.
				if ((object)web2 == null)
				{
					throw new InvalidOperationException(string.Format("Failed to open site {0}.", siteUrl));
				}
				SPContentTypeCollection contentTypes = ResolveList(web2, listName, true, false).ContentTypes;
				Dictionary<string, string> result = new Dictionary<string, string>(contentTypes.Count);
				IEnumerator enumerator = contentTypes.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						SPContentType currentCT = (SPContentType)enumerator.Current;
						result.Add(currentCT.Id.ToString(), currentCT.Name);
					}
				}
				finally
				{
					// The enumerator is disposed only if it implements IDisposable, mirroring what
					// a foreach loop does.
					IDisposable disp = enumerator as IDisposable;
					if ((object)disp != (object)null)
					{
						disp.Dispose();
					}
				}
				LogHelper.LogInfo("GetListContentTypesReferences succeed, listName={0}.", new object[] { listName });
				return result;
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("Failed to get content types information for list {0}.", new object[] { siteUrl, listName, ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				DeployerHelpers.DisposeWeb(web2);
			}
		}
		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public string AddListFromFeature(LicenseActionDetails actionDetails, string siteUrl, string strListName, System.Guid featureId, int templateId, bool enableQuickLaunch)
		{
			try
			{
				{
					// Same threading pattern as AddList, with the arguments in the order of
					// AddListFromFeatureDelegate.
					var withBlock = new ThreadHelper((Delegate)new AddListFromFeatureDelegate(CreateListFromFeatureWorker), new object[] { actionDetails, siteUrl, strListName, featureId, templateId, enableQuickLaunch });
					withBlock.Start();
					withBlock.WaitForThread();
					withBlock.ThrowException();
					return withBlock.Output as string;
				}
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("Failed to add list from feature {0} to site {1}.", new object[] { siteUrl, strListName, ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
		}
		/// <summary>
		/// Creates a list from a feature's list template and returns its schema XML. There is no
		/// catch here: any exception, including a quick launch failure, ends the worker and is
		/// raised again by ThrowException in AddListFromFeature, which logs and wraps it.
		/// </summary>
		private static string CreateListFromFeatureWorker(LicenseActionDetails actionDetails, string siteUrl, string strListName, System.Guid featureId, int templateId, bool enableQuickLaunch)
		{
			string result = default(string);
			SPWeb web2 = null;
			try
			{
				ValidateLicenseAction(actionDetails);
				Guid guid = default(Guid);
				string text = null;
				web2 = DeployerHelpers.OpenWebByUrl(siteUrl);
				// The feature id is passed as text along with the template id; the list gets an
				// empty description.
				guid = web2.Lists.Add(strListName, string.Empty, (string)null, featureId.ToString(), templateId, (string)null);
				text = guid.ToString(ResourceStrings.GetString(842)).ToUpper();
				SPList list2 = GetListForWeb(web2, text, true, false);
				list2.OnQuickLaunch = enableQuickLaunch;
				list2.Update();
				PerformLicenseAction(actionDetails);
				result = list2.SchemaXml;
				return result;
			}
			finally
			{
				DeployerHelpers.DisposeWeb(web2);
			}
		}
		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public string AddAttachment(string siteUrl, string listName, string listItemId, string fileName, byte[] attachment)
		{
			SPWeb web2 = null;
			try
			{
				web2 = DeployerHelpers.OpenWebByUrl(siteUrl);
				return ResolveList(web2, listName, true, false).GetItemById(Convert.ToInt32(listItemId)).Attachments.AddNow(fileName, attachment);
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("Failed to add attachment to list's item. siteUrl = {0} | listId = {1}", new object[] { siteUrl, listName, ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				DeployerHelpers.DisposeWeb(web2);
			}
		}
		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public bool CheckOutFile(string siteUrl, string pageUrl, string checkoutToLocal, string lastmodified)
		{
			SPFile oFile = default(SPFile);
			bool canCheckOutToLocal = default(bool);
			bool forceCheckOut = default(bool);
			SPWeb web2 = null;
			bool result = default(bool);
			try
			{
				web2 = DeployerHelpers.OpenWebByUrl(siteUrl);
				oFile = web2.GetFile(pageUrl);
				canCheckOutToLocal = false;
				forceCheckOut = false;
				if ((object)oFile != null)
				{
					if (!(string.IsNullOrEmpty(checkoutToLocal)))
					{
						// forceCheckOut records whether the text parsed and canCheckOutToLocal
						// holds the parsed value, so CheckOut's first argument is true only for
						// text such as "True". "false", "yes" or an empty value all give false.
						forceCheckOut = bool.TryParse(checkoutToLocal, out canCheckOutToLocal);
					}
					if (oFile.CheckOutStatus == SPFile.SPCheckOutStatus.None)
					{
						// lastmodified is passed through to SPFile.CheckOut as given, without any
						// check here.
						oFile.CheckOut(forceCheckOut && canCheckOutToLocal, lastmodified);
						result = true;
					}
					else
					{
						result = false;
					}
				}
				else
				{
					throw new FileNotFoundException(string.Format("File {0} does not exist.", pageUrl));
				}
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("Failed to check out the page {0}.", new object[] { pageUrl, ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				DeployerHelpers.DisposeWeb(web2);
			}
			return result;
		}
		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public bool CheckInFile(string siteUrl, string pageUrl, string comment, string checkinType)
		{
			bool result = default(bool);
			try
			{
				SPCheckinType spCheckinType;
				try
				{
					// An unknown or null checkinType falls back to a minor check-in instead of
					// failing the call.
					spCheckinType = (SPCheckinType)Enum.Parse(typeof(SPCheckinType), checkinType);
				}
				catch (Exception ex)
				{
					LogHelper.LogInfo("Invalid checkin type received {0} in call to CheckInFile. Will check in as minor version.", new object[] { checkinType, ex });
					spCheckinType = SPCheckinType.MinorCheckIn;
				}
				// The page URL must pass SharePoint's domain compatibility check against the
				// current request's URL; otherwise nothing is opened and false is returned.
				if (SPSite.ValidateDomainCompatibility(SPAlternateUrl.ContextUri.AbsoluteUri, pageUrl))
				{
					// The web is opened from the page URL itself, not from siteUrl, which is not
					// used after this point.
					SPWeb web4 = DeployerHelpers.OpenWebByUrl(new Uri(pageUrl).ToString());
					try
					{
						SPListItem listItem = web4.GetListItem(pageUrl);
						SPFile oFile;
						if ((object)listItem == (object)null)
						{
							oFile = web4.GetFile(pageUrl);
						}
						else
						{
							// An item with required fields still empty is refused with a SOAP
							// error before CheckIn is attempted.
							if (listItem.MissingRequiredFields)
							{
								throw SoapErrors.MakeCOMException(SoapErrors.SoapErrorsEnum.CheckInWithMissingFields, Talnelio.Common.Collection.EmptyArray<object>.Instance);
							}
							oFile = listItem.File;
						}
						if ((object)oFile == null)
						{
							result = false;
						}
						else if (oFile.CheckOutStatus == SPFile.SPCheckOutStatus.LongTerm || oFile.CheckOutStatus == SPFile.SPCheckOutStatus.LongTermOffline)
						{
							oFile.CheckIn(comment, spCheckinType);
							// The status is read again after CheckIn; if the file is still checked
							// out, the call reports false.
							if (oFile.CheckOutStatus == SPFile.SPCheckOutStatus.LongTerm)
							{
								result = false;
							}
							else if (oFile.CheckOutStatus != SPFile.SPCheckOutStatus.LongTermOffline)
							{
								result = true;
							}
							else
							{
								result = false;
							}
						}
						else
						{
							result = false;
						}
					}
					finally
					{
						DeployerHelpers.DisposeWeb(web4);
					}
				}
				else
				{
					result = false;
				}
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("Failed to check in the page {0}.", new object[] { pageUrl, ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			return result;
		}
		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public string GetListItems(string siteUrl, string strListName, string strViewName, string strQuery, string strViewFields, string strRowLimit, string strQueryOptions, string strWebId)
		{
			SPWeb web2 = null;
			try
			{
				if (!(string.IsNullOrEmpty(strWebId)))
				{
					web2 = DeployerHelpers.OpenWebById(siteUrl, new Guid(strWebId));
				}
				else
				{
					web2 = DeployerHelpers.OpenWebByUrl(siteUrl);
				}
				return QueryListItemsXml(siteUrl, null, strListName, strViewName, strQuery, strViewFields, strRowLimit, null, strQueryOptions, null, web2);
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("Failed to get items for list {0}.", new object[] { strListName, ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				DeployerHelpers.DisposeWeb(web2);
			}
		}
		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public string GetVersionCollection(string siteUrl, string strListId, string strListItemId, string strFieldName)
		{
			SPListItem oListItem = default(SPListItem);
			StringBuilder sb = default(StringBuilder);
			SPWeb web2 = null;
			StringWriter strWriter;
			XmlTextWriter versionDetailXml;
			string result;
			try
			{
				web2 = DeployerHelpers.OpenWebByUrl(siteUrl);
				oListItem = ResolveList(web2, strListId, true, false).GetItemById(Convert.ToInt32(strListItemId));
				sb = new StringBuilder();
				strWriter = new StringWriter(sb);
				try
				{
					versionDetailXml = new XmlTextWriter(strWriter);
					try
					{
						versionDetailXml.WriteStartElement("Versions");
						IEnumerator enumerator = oListItem.Versions.GetEnumerator();
						try
						{
							while (enumerator.MoveNext())
							{
								var version = (SPListItemVersion)enumerator.Current;
								// Versions where the field is null are skipped, so the result can
								// be an empty Versions element.
								if ((object)version[strFieldName] != (object)null)
								{
									versionDetailXml.WriteStartElement("Version");
									versionDetailXml.WriteAttributeString(strFieldName, version[strFieldName].ToString());
									versionDetailXml.WriteAttributeString("Created", SPUtility.CreateISO8601DateTimeFromSystemDateTime(version.Created));
									versionDetailXml.WriteEndElement();
								}
							}
						}
						finally
						{
							IDisposable disp = enumerator as IDisposable;
							if ((object)disp != (object)null)
							{
								disp.Dispose();
							}
						}
						versionDetailXml.WriteEndElement();
						// Close runs before the StringBuilder is read, so every element written so
						// far, including the end of Versions, is in the text.
						versionDetailXml.Close();
					}
					finally
					{
						if (versionDetailXml != null)
						{
							((IDisposable)versionDetailXml).Dispose();
						}
					}
				}
				finally
				{
					if (strWriter != null)
					{
						((IDisposable)strWriter).Dispose();
					}
				}
				result = sb.ToString();
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("Failed to get versions for listId:{0} listItemId:{1}.", new object[] { siteUrl, strListId, ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				DeployerHelpers.DisposeWeb(web2);
			}
			return result;
		}
		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public string GetAttachmentCollection(string siteUrl, string listName, string listItemId)
		{
			SPWeb web2 = null;
			StringBuilder sb;
			StringWriter strWriter;
			XmlTextWriter attachmentXmlFile;
			int attachmentCount = default(int);
			int counter2 = default(int);
			SPAttachmentCollection oAttachments = default(SPAttachmentCollection);
			string result;
			try
			{
				web2 = DeployerHelpers.OpenWebByUrl(siteUrl);
				sb = new StringBuilder();
				strWriter = new StringWriter(sb);
				try
				{
					attachmentXmlFile = new XmlTextWriter(strWriter);
					try
					{
						SPListItem listItem = ResolveList(web2, listName, true, false).GetItemById(Convert.ToInt32(listItemId));
						// The count is read once before the loop and the index runs from 0 to
						// count minus 1.
						attachmentCount = listItem.Attachments.Count;
						attachmentXmlFile.WriteStartElement("Attachments");
						oAttachments = listItem.Attachments;
						counter2 = 0;
						while (counter2 < attachmentCount)
						{
							attachmentXmlFile.WriteElementString("AttachmentURL", (oAttachments.UrlPrefix + (oAttachments[counter2])));
							counter2 = counter2 + 1;
						}
						attachmentXmlFile.WriteEndElement();
						attachmentXmlFile.Close();
					}
					finally
					{
						if (attachmentXmlFile != null)
						{
							((IDisposable)attachmentXmlFile).Dispose();
						}
					}
				}
				finally
				{
					if (strWriter != null)
					{
						((IDisposable)strWriter).Dispose();
					}
				}
				result = sb.ToString();
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("Failed to get attachments. siteUrl = {0} | listId = {1}", new object[] { siteUrl, listName, ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				DeployerHelpers.DisposeWeb(web2);
			}
			return result;
		}
		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public void DeleteList(string siteUrl, string strListName)
		{
			SPWeb web2 = null;
			try
			{
				web2 = DeployerHelpers.OpenWebByUrl(siteUrl);
				SPList oList = ResolveList(web2, strListName, false, false);
				if (web2.Site.WebApplication.RecycleBinEnabled)
				{
					oList.Recycle();
				}
				else
				{
					oList.Delete();
				}
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("Failed to delete List siteUrl {0} strListName {1}.", new object[] { siteUrl, strListName, ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				DeployerHelpers.DisposeWeb(web2);
			}
		}
		[OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
		public string GetListCollection(string siteUrl)
		{
			SPWeb web2 = null;
			try
			{
				web2 = DeployerHelpers.OpenWebByUrl(siteUrl);
				StringBuilder sb = new StringBuilder();
				StringWriter strWriter = new StringWriter(sb);
				try
				{
					XmlTextWriter listXmlFile = new XmlTextWriter(strWriter);
					try
					{
						listXmlFile.WriteStartElement("Lists");
						IEnumerator enumerator = web2.Lists.GetEnumerator();
						try
						{
							while (enumerator.MoveNext())
							{
								SPList onelist = (SPList)enumerator.Current;
								// WriteRaw inserts the properties XML unescaped, so each list's
								// own XML becomes child markup of Lists.
								listXmlFile.WriteRaw(onelist.PropertiesXml);
							}
						}
						finally
						{
							IDisposable disp = enumerator as IDisposable;
							if ((object)disp != (object)null)
							{
								disp.Dispose();
							}
						}
						listXmlFile.WriteEndElement();
						listXmlFile.Close();
					}
					finally
					{
						if (listXmlFile != null)
						{
							((IDisposable)listXmlFile).Dispose();
						}
					}
				}
				finally
				{
					if (strWriter != null)
					{
						((IDisposable)strWriter).Dispose();
					}
				}
				return sb.ToString();
			}
			catch (Exception ex)
			{
				LogHelper.LogInfo("Failed to get collection of SharePoint Lists.siteUrl = {0}", new object[] { siteUrl, ex });
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
			}
			finally
			{
				DeployerHelpers.DisposeWeb(web2);
			}
		}
	}
}
