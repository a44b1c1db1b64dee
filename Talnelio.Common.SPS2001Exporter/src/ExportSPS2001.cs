/*
 * Exports a document workspace from a WebDAV portal server into a local folder tree and a single
 * XML data file. Export runs the steps in order: it checks that PKMCDO objects can be created,
 * checks the connection and workspace, and reads property definitions and content classes through
 * SEARCH queries. Each server reply is reshaped by an XSLT stylesheet embedded in the assembly. It
 * then walks the folders recursively, streams document entries into a temporary file and queues
 * each file for download, reading role permissions through PKMCDO under impersonation. Finally it
 * writes exportData.tdx, creates the local folders under FileStore and downloads the queued files
 * with retries. One synchronous XMLHTTP object carries every WebDAV request, and the progress
 * indicator's stop signal is polled throughout, so a stop leaves partial output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

using MSXML2;

using PKMCDO;

using Talnelio.Common;

using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.SPS2001Exporter
{
	/// <summary>
	/// Holds all state for one export run; the fields below are filled step by step by Export, so
	/// most private methods assume the earlier steps have already run.
	/// </summary>
	public class ExportSPS2001 : IProgressStatusIndicatorSupplier
	{
		/// <summary>
		/// Folder tree built from the root listing; ExploreSPSFoldersRec moves each explored
		/// sub-folder node under its parent, so after exploration it nests like the server's tree
		/// and is written out as the folders node and walked by CreateFolderStruct.
		/// </summary>
		private MSXML2.DOMDocument60Class _foldersXML;
		/// <summary>
		/// Writes each document entry into the temporary file while folders are explored; it is
		/// opened and closed by ExploreSPS, and Export then copies its document elements into the
		/// final data file.
		/// </summary>
		private XmlTextWriter _docsXMLWriter;
		/// <summary>
		/// Path returned by GetTempFileName; Export deletes the file after the downloads have run.
		/// </summary>
		private string _docsXMLTempFile;
		/// <summary>
		/// Download queue, one entry per document written to the temporary file;
		/// ExportDocumentsToLocalPath swaps it for the failed subset between retry passes.
		/// </summary>
		private List<DocumentInfo> _documentsToDownload;
		/// <summary>
		/// Property definitions produced by SPSProperties.xsl plus the ones Export appends; clones
		/// of its root are attached to search results so the stylesheets can see the definitions.
		/// </summary>
		private MSXML2.DOMDocument60Class _propertiesXML;
		/// <summary>
		/// Content classes and property sets from SPSContentClass.xsl; a clone is attached to every
		/// sub-folder listing before its transform.
		/// </summary>
		private MSXML2.DOMDocument60Class _contentClassesXML;
		/// <summary>
		/// Output root; Export makes it the current directory, so the relative FILE_SYSTEM_ROOT and
		/// data file paths resolve inside it.
		/// </summary>
		private readonly string _destFolder = ".";
		private readonly string _workspaceHref;
		/// <summary>
		/// Workspace href joined with the documents folder name and URL-decoded; it is the start
		/// point of exploration and the target of CheckConnection.
		/// </summary>
		private readonly string _documentsRootHref;
		private readonly string _documentsRootPath;
		private readonly string _username = "";
		private readonly string _password = "";
		/// <summary>
		/// Denominator of the exploration progress, taken from a deep folder count; set to 1 when
		/// that count query fails.
		/// </summary>
		private int _allFolderNumberInRoot;
		/// <summary>
		/// Counts every folder explored; unlike _subFolderCount it is never reset, and it feeds the
		/// progress fraction.
		/// </summary>
		private int _currentFolderCount;
		/// <summary>
		/// Relative to the current directory, which Export has set to the destination folder.
		/// </summary>
		private const string FILE_SYSTEM_ROOT = "./FileStore";
		private string _saveCurrDir;
		/// <summary>
		/// One XMLHTTP instance shared by every WebDAV call; each call reopens it synchronously, so
		/// requests never overlap on one exporter.
		/// </summary>
		private MSXML2.XMLHTTP60Class _xmlHttp;
		/// <summary>
		/// Optional bounds for names of the root's direct child folders; ExploreSPSFoldersRec
		/// applies them, and null or empty disables a side.
		/// </summary>
		private readonly string _folderNameRangeStart;
		private readonly string _folderNameRangeEnd;
		/// <summary>
		/// Property names asked for in BPROPFIND requests for version hrefs; Export also derives
		/// extra namespace prefixes from it.
		/// </summary>
		private StringCollection _propertiesCollection;
		/// <summary>
		/// Maps a namespace URI to its short prefix; ReplaceNamespace and ExtractPropNamespace read
		/// it when BPropFind builds property elements.
		/// </summary>
		private Hashtable _namespaces;
		/// <summary>
		/// Comma-led list of quoted property ids that GetSPSDocuments inserts into
		/// SELECT_DOCUMENTS_SQL.
		/// </summary>
		private string
			_propertyList;
		/// <summary>
		/// Distinct user ids met in any permission list; InsertSecurityElements writes one user
		/// entity per entry.
		/// </summary>
		private readonly ArrayList _globalUserCollection = new ArrayList();

		/// <summary>
		/// Role name to mask; the keys become the permission and role ids written by
		/// InsertSecurityElements.
		/// </summary>
		private static readonly Hashtable Role2PermissionMask;
		/// <summary>
		/// When set, document searches are capped at 10 rows instead of 40000.
		/// </summary>
		private bool _evalVer;
		/// <summary>
		/// Progress and stop signal; callers get only a read-only view through
		/// GetProgressStatusIndicator.
		/// </summary>
		private readonly IProgressStatusIndicator _psi = new ProgressStatusIndicator();
		private readonly IExecutionReport _report = new Talnelio.Common.ExecutionReport.ExecutionReport();

		/// <summary>
		/// HttpUtility.UrlDecode turns '+' into a space, so '+' is first escaped to "%2B" to keep
		/// it literal. Example: "a+b%20c" becomes "a%2Bb%20c", which decodes to "a+b c".
		/// </summary>
		private static string UrlDecode(string url)
		{
			return HttpUtility.UrlDecode(url.Replace("+", Uri.HexEscape('+')));
		}
		/// <summary>
		/// Runs once per process before any instance: it creates the stylesheet cache shared by all
		/// instances, registers both log names as separate files, and fills the role table.
		/// </summary>
		static ExportSPS2001()
		{
			Role2PermissionMask = new Hashtable();
			ResourceXmlCache = new Dictionary<string, MSXML2.FreeThreadedDOMDocument60Class>();
			Log.SetSeparateLogFile(SAFE_LOG_NAME, SAFE_LOG_NAME);
			Log.SetSeparateLogFile(LOG_NAME, LOG_NAME);

			Role2PermissionMask["Coordinators"] = SPS01RoleMask.Coordinators;
			Role2PermissionMask["Authors"] = SPS01RoleMask.Authors;
			Role2PermissionMask["Approvers"] = SPS01RoleMask.Approvers;
			Role2PermissionMask["Readers"] = SPS01RoleMask.Readers;
		}
		/// <summary>
		/// Connects with empty credentials and no folder name range.
		/// </summary>
		public ExportSPS2001(string workspaceHref, string destinationPath, string spsDocumentsFolderName)
			: this(workspaceHref, destinationPath, spsDocumentsFolderName, "", "")
		{
		}

		public ExportSPS2001(string workspaceHref, string destinationPath, string spsDocumentsFolderName, string userName, string password)
			: this(workspaceHref, destinationPath, spsDocumentsFolderName, userName, password, null, null)
		{
		}

		/// <summary>
		/// The relative folder and the workspace href may use either slash form; both are
		/// normalised before the root href is built.
		/// </summary>
		public ExportSPS2001(string workspaceHref, string destinationPath, string spsDocumentsFolderName, string userName, string password, string folderNameRangeStart, string folderNameRangeEnd)
		{
			// Trailing slashes are removed so the joins below yield exactly one slash between
			// parts.
			_workspaceHref = workspaceHref.TrimEnd(StringSplits.Slash);
			_documentsRootHref = UrlDecode(_workspaceHref.Replace(@"\", "/") + "/" + spsDocumentsFolderName.Replace(@"\", "/").Trim(StringSplits.Slash));
			// The transforms compare the root with the hrefs the server answers, so they get it escaped as the server
			// escapes an href's segments (UTF-8), with "%20" read as a space as they read the hrefs'.
			_documentsRootPath = Uri.EscapeDataString(_documentsRootHref).Replace("%2F", "/").Replace("%3A", ":").Replace("%20", " ");

			// Example: "C:\Out \Run\" loses its trailing backslash, turns into "C:/Out /Run", and
			// the regex drops the whitespace before a slash, giving "C:/Out/Run".
			_destFolder = destinationPath.TrimEnd(StringSplits.Slashes).Replace(@"\", "/");
			Regex regex = new Regex(@"\s+/");
			_destFolder = regex.Replace(_destFolder, "/");
            // Creating the XMLHTTP object is the first use of MSXML 6.0, so any failure here is
            // rethrown as that missing component.
            try
            {
                InitXmlHttp();
            }
            catch (Exception ex)
            {
                throw new TalnelioException("MSXML 6.0 is not installed.", ex);
            }
			// Null credentials become empty strings, which every open call and impersonation then
			// receives.
			_username = userName ?? "";
			_password = password ?? "";
			_folderNameRangeStart = folderNameRangeStart;
			_folderNameRangeEnd = folderNameRangeEnd;
		}

        private void InitXmlHttp()
        {
            InitXmlHttp(false);
        }

        /// <summary>
        /// Without forceInit an existing object is kept, so repeated calls reuse one connection
        /// object.
        /// </summary>
        private void InitXmlHttp(bool forceInit)
        {
            if (_xmlHttp == null || forceInit)
            {
                _xmlHttp = new XMLHTTP60Class();
            }
        }

		#region SPS API

		#region Initial check functions
		/// <summary>
		/// Creating a KnowledgeWorkspaceClass is the probe; any exception means PKMCDO can't be
		/// used, and it is logged rather than thrown.
		/// </summary>
		public static bool CheckPKMCDO()
		{
			try
			{
				Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Checking PKMCDO");
				new KnowledgeWorkspaceClass();
				Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Succeed to access PKMCDO objects");
				return true;
			}
			catch (Exception e)
			{
				Log.WriteLine(LOG_NAME, PKMCDO_FAILED, e);
			}
			return false;
		}
	    /// <summary>
		/// Checks the PKMCDO Objects.
		/// IF this objects are not installed, notifies the user  and return.
		/// </summary>
		/// <returns>True if the PKMCDO Objects exist, False if doesn't.</returns>
		public bool CheckPKMCDOInstalled()
		{         
			//try to create PKMCDO object.
			if (CheckPKMCDO())
			{
				return true;
			}

			// When the probe fails, the two report entries tell the user which client components
			// to install.
			UpdateStaus(ExecutionReportEntryType.Information, PKMCDO_FAILED);
			UpdateStaus(ExecutionReportEntryType.Information, PKMCDO_REFERENCE + PKMCDO_LINK);
			return false;
		}
		
		/// <summary>
		/// Checks the access to the Workspace.
		/// </summary>
		/// <param name="href">Workspace Url.</param>
		/// <returns>Document Folder Name.</returns>
		public string CheckWorkspace(string href)
		{
			string documentFolderName;
			try
			{
				Log.WriteLine(LogLevel.Debug, LOG_NAME, "Checking workspace '{0}'", href);
				Log.WriteLine(LogLevel.Debug, SAFE_LOG_NAME, "Checking workspace");
				// Build the Properties list.
				const string DAV_CONTENT_CLASS = "DAV:contentclass";
				const string URN_WORKSPACE_DOCUMENTS_FOLDER = "urn:schemas-microsoft-com:workspace#DocumentsFolder";
				StringCollection props = new StringCollection {DAV_CONTENT_CLASS, URN_WORKSPACE_DOCUMENTS_FOLDER};

				// A Depth 0 PROPFIND for just the content class and the documents-folder property;
				// a null reply means the request failed or was stopped.
				DOMDocument60Class pfinddoc = PropFind(href, props);
				if (pfinddoc == null)
				{
					Log.WriteLine(LogLevel.Debug, LOG_NAME, "Check Workspace '{0}' FAILED!", href);
					Log.WriteLine(LogLevel.Debug, SAFE_LOG_NAME, "Check Workspace FAILED. The path specified is not a workspace or it's not accessible");
					return "";
				}

				pfinddoc.setProperty("SelectionNamespaces",
					@"xmlns:a=""DAV:"" xmlns:h=""urn:schemas-microsoft-com:workspace""");
				// A reply without a content class makes .text throw; that and this mismatch both
				// land in the catch below, so the method returns "".
				if
					(pfinddoc.selectSingleNode("/a:multistatus/a:response/a:propstat/a:prop/a:contentclass").text !=
					 "urn:content-classes:workspace")
				{
					throw new TalnelioException("The path specified it's not a workspace");
				}

				// The returned folder name is only checked for being non-empty by Export; the
				// folder name passed to the constructor is used for the rest of the run.
				documentFolderName = pfinddoc.selectSingleNode("/a:multistatus/a:response/a:propstat/a:prop/h:DocumentsFolder").text;
				Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Check Workspace Succeeded. Documents Folder is: '{0}'", documentFolderName);
				Log.WriteLine(LogLevel.Verbose, SAFE_LOG_NAME, "Check Workspace Succeeded");
			}
			catch (Exception e)
			{
				Log.WriteLine(LOG_NAME, "Check Workspace '{0}' FAILED!", href, e);
				Log.WriteLine(SAFE_LOG_NAME, "Check Workspace FAILED. The path specified is not a workspace or it's not accessible", e);
				return "";
			}
			return documentFolderName;
		}

		/// <summary>
		/// Checks the connection to Workspace.
		/// </summary>
		/// <returns>True if the Connection is OK, False if connection failed.</returns>
		public bool CheckConnection()
		{
			// Sends a Depth 0 PROPFIND with an empty body to the documents root. Only 404 and 401
			// count as failure here; any other status returns true, while an exception from send,
			// such as an unreachable host, returns false with a report entry.
			try
			{
				_xmlHttp.open("PROPFIND", _documentsRootHref, false, _username, _password);
				_xmlHttp.setRequestHeader("Connection", "Keep-Alive");
				_xmlHttp.setRequestHeader("content-type", "text/xml");
				_xmlHttp.setRequestHeader("Depth", "0");
				_xmlHttp.setRequestHeader("Translate", "f");
				_xmlHttp.setRequestHeader("Brief", "f");
				_xmlHttp.send(new DOMDocument60Class());

				// Thrown inside the try so that the catch turns it into a Failed report entry and
				// a false result.
				if (_xmlHttp.status == 404)
				{
					throw new SPS2001ExporterException("Connection failed with status: {0}. The path specified is not a workspace or it's not accessible", _xmlHttp.status);
				}
				if (_xmlHttp.status == 401)
				{
					throw new SPS2001ExporterException("Connection failed with status: {0}. Incorrect username or password.", _xmlHttp.status);
				}
			}
			catch (Exception e)
			{
				UpdateStaus(ExecutionReportEntryType.Failed, e.Message);
				Log.WriteLine(LogLevel.Verbose, this, "FAILED connecting to: '{0}'.", _workspaceHref, e);
				Log.WriteLine(LOG_NAME, "FAILED connecting to: '{0}'.", _workspaceHref, e);
				Log.WriteLine(SAFE_LOG_NAME, "FAILED connecting to: '{0}'.", _workspaceHref, e);
				return false;
			}
			return true;
		}
		#endregion

		#region Utils

		/// <summary>
		/// Stylesheets keyed by the name callers pass, shared by all instances for the life of the
		/// process; the lock guards the dictionary only.
		/// </summary>
		private static readonly Dictionary<string, MSXML2.FreeThreadedDOMDocument60Class> ResourceXmlCache;
		/// <summary>
		/// Looks up the cache under the lock, loads outside it, then adds under the lock again. If
		/// two threads load the same name at once, the first document added stays cached while each
		/// caller returns the document it loaded.
		/// </summary>
		private static FreeThreadedDOMDocument60Class GetResourceXML(string strIdentifier)
		{
			// Resources are cached here for performance:
			string key = strIdentifier;
			lock (ResourceXmlCache)
			{
				FreeThreadedDOMDocument60Class resource_doc;

				if (ResourceXmlCache.TryGetValue(key, out resource_doc))
				{
					return resource_doc;
				}
			}

			// [else] this is the first time need one of these, so let load it:
			MSXML2.FreeThreadedDOMDocument60Class doc = new FreeThreadedDOMDocument60Class();
			doc.async = false;
			doc.resolveExternals = false;
			doc.validateOnParse = false;

			Assembly lAssembly = Assembly.GetExecutingAssembly();
			string assemblyName = lAssembly.GetName().Name;
			// Resource names carry the assembly name as prefix: "SPSFolder.xsl" becomes "<assembly
			// name>.SPSFolder.xsl". The cache key stays the name as passed.
			if (!strIdentifier.StartsWith(assemblyName))
				strIdentifier = assemblyName + "." + strIdentifier;

			// Get the XSLT from the resources
			System.IO.Stream ss = lAssembly.GetManifestResourceStream(strIdentifier);

			// A missing resource returns null and is not cached, so the next call looks again.
			if (ss == null)
				return null;

			System.IO.StreamReader sr = new System.IO.StreamReader(ss, System.Text.Encoding.UTF8);
			if (!doc.loadXML(sr.ReadToEnd()))
			{
				throw new SPS2001ExporterException("Couldn't load XSLT data");
			}

			ss.Close();
			// Enables script blocks inside the stylesheets; set before the document is cached so
			// every user sees it.
			doc.setProperty("AllowXsltScript", "true");

			// Checked again because another thread may have added the same key since the first
			// lookup.
			lock (ResourceXmlCache)
			{
				if (!ResourceXmlCache.ContainsKey(key))
				{
					ResourceXmlCache.Add(key, doc);
				}
			}
			return doc;
		}
		/// <summary>
		/// Runs a cached stylesheet over sourceXml into a new document. parameters holds name/value
		/// pairs passed as stylesheet parameters; folder listings are then enriched with PKMCDO
		/// folder properties.
		/// </summary>
		public DOMDocument60Class Transform2(DOMDocument60Class sourceXml, string xsltResourceName, params string[] parameters)
		{
			sourceXml.async = false;
			DOMDocument60Class transfromedXml = new DOMDocument60Class();
			transfromedXml.async = false;

			FreeThreadedDOMDocument60Class xslt = GetResourceXML(xsltResourceName);

			IXSLTemplate template = new XSLTemplate60Class();
			template.stylesheet = xslt;

			IXSLProcessor xslProcessor = template.createProcessor();
			xslProcessor.input = sourceXml;

			//should be even number of params, parameters are pairs of: <name, value>
			if (parameters != null && parameters.Length != 0 && parameters.Length % 2 == 0)
			{
				// Runs only for a non-empty even count; an odd count drops every parameter, so the
				// stylesheet falls back to its parameter defaults.
				for (int i = 0; i < parameters.Length / 2; i++)
				{
					//parameter[i] is the parameter name
					//paramater[i+1] is the parameter value
					string param = parameters[i * 2];
					object val = parameters[i * 2 + 1];
					xslProcessor.addParameter(param, val, "");
				}
			}

			xslProcessor.transform();
			xslProcessor.output = transfromedXml;
			xslProcessor.transform();
			// Only folder listings transformed with parameters get PKMCDO properties merged in;
			// GetSPSSubFoldersXML is the caller that does this.
			if (parameters != null && parameters.Length != 0 && String.Compare(xsltResourceName, @"SPSFolder.xsl", true) == 0)
			{
				return UpdateFolderPropertyXml(transfromedXml);
			}
			return transfromedXml;
		}

		/// <summary>
		/// Reads the four or five folder properties for every folder element through PKMCDO, then
		/// writes them as property elements into the matching folder. A stop signal returns the
		/// document as far as it got.
		/// </summary>
		private DOMDocument60Class UpdateFolderPropertyXml(DOMDocument60Class folderXmlDoc)
		{
			// With no folder elements the document is returned unchanged and PKMCDO is never
			// opened.
			var folders = folderXmlDoc.selectNodes("folders/folder");
			if (folders.length == 0)
				return folderXmlDoc;
			var folderHrefToFolderProperty = new
				Dictionary<string, Dictionary<string, object>>(0);

			foreach (IXMLDOMNode folder in folders)
			{
				if (_psi.StopSignaled) return folderXmlDoc;
				try
				{
					// The folder's second attribute is taken as its href; a failure for one folder
					// is logged and that folder simply gets no extra properties.
					GetFolderProperties((folder.attributes).get_item(1).text, ref folderHrefToFolderProperty);
				}
				catch (Exception e)
				{
					Log.WriteLine(LOG_NAME, "GetFolderProperties FAILED for folder '{0}'", folder.attributes.get_item(1).text, e);
				}
			}

			foreach (var keyValuePair in folderHrefToFolderProperty)
			{
				if (_psi.StopSignaled) return folderXmlDoc;
				var value = keyValuePair.Value;
				// The href is matched literally inside the XPath, so it must equal the folder's
				// href attribute exactly.
				var folderNode = folderXmlDoc.selectSingleNode("//folders/folder[@href='" + keyValuePair.Key + "']");
				if (folderNode != null)
				{
					// Need to add property tags directly after the object property tags.
					// properties are: DisplayName,IsHidden,IsReadOnly,ParentName
					foreach (IXMLDOMNode refNode in folderNode.childNodes)
					{
						if (_psi.StopSignaled) return folderXmlDoc;
						// Inserts all properties before the first child that is not a property
						// element, then stops; a folder whose children are all property elements
						// gets nothing added.
						if (refNode.baseName != "property")
						{
							foreach (var propertyKey in value)
							{
								IXMLDOMElement propRef = folderNode.ownerDocument.createElement("property");
								propRef.setAttribute("ref", propertyKey.Key);
								if (propertyKey.Value != null)
								{
									propRef.text = propertyKey.Value.ToString();
								}
								folderNode.insertBefore(propRef, refNode);
							}
							break;
						}
					}
				}
			}
			return folderXmlDoc;
		}

		/// <summary>
		/// Opens the folder read-only and fails if it doesn't exist; the values are read from
		/// PKMCDO at the moment of the call.
		/// </summary>
		private static void GetFolderProperties(string href, ref Dictionary<string, Dictionary<string, object>> folderHrefToFolderProperty)
		{
			KnowledgeFolder folder = new KnowledgeFolderClass();
			string folderHref = UrlDecode(href);
			// The stored href is URL-decoded before PKMCDO opens it, while the dictionary key
			// stays the encoded href that the XML uses.
			folder.DataSource.Open(folderHref, null, ConnectModeEnum.adModeRead, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenSource, null, null);

			Dictionary<string, object> folderProperties;
			if (!folderHrefToFolderProperty.TryGetValue(href, out folderProperties))
			{
				folderProperties = new Dictionary<string, object>();
				folderProperties.Add("DisplayName", folder.DisplayName);
				folderProperties.Add("IsHidden", folder.IsHidden);
				folderProperties.Add("IsReadOnly", folder.IsReadOnly);
				folderProperties.Add("ParentName", folder.ParentName);

				// PublishingModel exists only for smart folders, so only their entries get a fifth
				// property.
				if (!string.IsNullOrEmpty(folder.ContentClass) && string.Compare(folder.ContentClass, "urn:content-classes:smartfolder") == 0)
				{
					folderProperties.Add("PublishingModel", folder.PublishingModel);
				}
			}
			// Dictionary.Add throws on a key already present; UpdateFolderPropertyXml's catch logs
			// that like any other failure.
			folderHrefToFolderProperty.Add(href, folderProperties);
		}

		/// <summary>
		/// Default row cap for queries that have no explicit limit.
		/// </summary>
		private DOMDocument60Class SearchSPS(string sql)
		{
			return SearchSPS(sql, "40000");
		}
		/// <summary>
		/// Sends the SQL as a DAV:searchrequest SEARCH to the workspace href. Only a 207
		/// Multi-Status reply counts as success; any other status or exception is logged and gives
		/// null, which every caller treats as failure.
		/// </summary>
		private DOMDocument60Class SearchSPS(string sql, string maxRow)
		{
			try
			{
				Log.WriteLine(LogLevel.Debug, SAFE_LOG_NAME, "Calling SearchSPS");
				Log.WriteLine(LogLevel.Debug, LOG_NAME, "Calling SearchSPS");
				DOMDocument60Class soapDoc = new DOMDocument60Class();

				// Always aimed at the workspace href; the SQL's SCOPE clause picks the folder that
				// is actually searched.
				_xmlHttp.open("SEARCH", _workspaceHref, false, _username, _password);
				_xmlHttp.setRequestHeader("Connection", "Keep-Alive");
				_xmlHttp.setRequestHeader("content-type", "text/xml");
				// The Range header and the max-rows header both carry maxRow, so "10" limits the
				// reply to the first rows only.
				_xmlHttp.setRequestHeader("Range", "rows=0-" + maxRow);
				_xmlHttp.setRequestHeader("MS-Search-TotalHits", "t");
				_xmlHttp.setRequestHeader("Translate", "f");
				_xmlHttp.setRequestHeader("MS-SEARCH-MAXROWS", maxRow);
				_xmlHttp.setRequestHeader("Brief", "t");

				var proccessInstruction = soapDoc.createProcessingInstruction("xml", @"version='1.0' encoding='UTF-8'");
				soapDoc.appendChild(proccessInstruction);

				var root = soapDoc.createNode(1, "a:searchrequest", "DAV:");
				soapDoc.appendChild(root);

				var sqlElement = soapDoc.createNode(1, "a:sql", "DAV:");
				sqlElement.text = sql;
				root.appendChild(sqlElement);

				Log.WriteLine(LogLevel.Debug, LOG_NAME, "Sending SEARCH Web Request to '{0}'. XML: {1}", (object)_workspaceHref, (object)soapDoc.xml);
				Log.WriteLine(LogLevel.Debug, SAFE_LOG_NAME, "Sending SEARCH Web Request");
				_xmlHttp.send(soapDoc);
				int statusCode = _xmlHttp.status;
				// The reply is parsed into the same document that held the request, replacing its
				// content.
				if (statusCode == 207)
				{
					Log.WriteLine(LogLevel.Debug, LOG_NAME, "SEARCH web request returned with status code: {0}", statusCode);
					Log.WriteLine(LogLevel.Debug, SAFE_LOG_NAME,"SEARCH web request returned with status code: {0}", statusCode);
					soapDoc.load(_xmlHttp.responseStream);
					return soapDoc;
				}
				throw new SPS2001ExporterException("SEARCH request failed with StatusCode:{0}", statusCode);
			}
			catch (Exception e)
			{
				Log.WriteLine(LOG_NAME, "SearchSPS FAILED in Workspace '{0}'\r\nSQL:{1}", _workspaceHref, sql, e);
				Log.WriteLine(SAFE_LOG_NAME, "SearchSPS FAILED!", e);
			}
			return null;
		}

	    /// <summary>
		/// Replaces the full Namespace with a short name. For example - "http://schemas.microsoft.com/repl/auth_picker/#Approvers" is 
		/// replaced with "repl:Approvers"
		/// </summary>
		/// <param name="fullUrn">The full Namespace of the element.</param>
		/// <returns>A string that represents the fullUrn string with a short name namespace.</returns>
		private static string ReplaceNamespace(string fullUrn, IDictionary namespaces)
		{
		    // Walks the namespace table; a key not ending in ':' or '/' gets '#' appended, and the
		    // first key whose replacement changes the string wins. Example: "DAV:displayname" with
		    // key "DAV:" becomes "a:displayname", while the key mapped to "f" matches its "#Title"
		    // form to give "f:Title". A name with no match is returned unchanged.
		    var result = fullUrn;
		    foreach (var key in namespaces.Keys)
		    {
		        var strKey = key.ToString();
                if (strKey == "") continue; // names without a namespace stay as they are
                // The added '#' matches the form that GetNamespaceFormFullPropName strips off, so
                // keys derived there line up here.
                if (!strKey.EndsWith(":") && !strKey.EndsWith("/")) strKey = strKey + "#";
		        result = fullUrn.Replace(strKey, (namespaces[key] == null ? "" : namespaces[key].ToString()) + ":");
		        if (result != fullUrn) break;
		    }
		    return result;
		}

	    /// <summary>
	    /// Uses the same matching as ReplaceNamespace but returns the matching key itself, the
	    /// namespace URI used when creating the property element. Example: "DAV:displayname" gives
	    /// "DAV:"; no match gives "".
	    /// </summary>
	    private static string ExtractPropNamespace(string fullUrn, IDictionary namespaces)
	    {
	        foreach (var key in namespaces.Keys)
	        {
                var strKey = key.ToString();
	            if (strKey == "") continue;
	            if (!strKey.EndsWith(":") && !strKey.EndsWith("/")) strKey = strKey + "#";
	            var tmpReplace = fullUrn.Replace(strKey, (namespaces[key] == null ? "" : namespaces[key].ToString()) + ":");
	            if (tmpReplace != fullUrn) return key.ToString();
	        }
	        return ""; 
	    }

		/// <summary>
		/// Cuts after the last ':', '#' or '/' and trims a trailing '#'. Example: "DAV:href" gives
		/// "DAV:", and "urn:a:b#Title" gives "urn:a:b", the form ReplaceNamespace later extends
		/// with '#'.
		/// </summary>
		private static string GetNamespaceFormFullPropName(string fullUrn)
		{
			int lastIndex = fullUrn.LastIndexOfAny(@":#/".ToCharArray());
			return fullUrn.Substring(0, lastIndex + 1).TrimEnd(StringSplits.Hash);
		}
		/// <summary>
		/// Batch form: one BPROPFIND sent to the workspace that names every href as a target.
		/// </summary>
		private DOMDocument60Class BPropFind(StringCollection hrefs, StringCollection props)
		{
			return BPropFind(_workspaceHref, hrefs, props, true);
		}
		/// <summary>
		/// Single form: a PROPFIND sent directly to the target href.
		/// </summary>
		private DOMDocument60Class PropFind(string targetHref, StringCollection props)
		{
			return BPropFind(targetHref, null, props, false);
		}
		/// <summary>
		/// Builds a DAV:propfind body with a target list for the batch form and one element per
		/// property, always at Depth 0. Each property becomes a prefixed element in its namespace,
		/// which needs _namespaces to be filled first. Returns null on a stop signal, a non-207
		/// status or any exception.
		/// </summary>
		private DOMDocument60Class BPropFind(string rootHref, StringCollection hrefs, StringCollection props, bool useBPropfind)
		{
			const string METHOD_BPROPFIND = "BPROPFIND";
			const string METHOD_PROPFIND = "PROPFIND";
			try
			{
				Log.WriteLine(LogLevel.Debug, SAFE_LOG_NAME, "Calling BPropFind");
				Log.WriteLine(LogLevel.Debug, LOG_NAME, "Calling SearchSPS");
				DOMDocument60Class soapDoc = new DOMDocument60Class();
				// Both verbs share the request headers; Brief "f" asks for the full reply format
				// here, unlike the SEARCH calls.
				_xmlHttp.open(useBPropfind ? METHOD_BPROPFIND : METHOD_PROPFIND, rootHref, false, _username, _password);
				_xmlHttp.setRequestHeader("Connection", "Keep-Alive");
				_xmlHttp.setRequestHeader("content-type", "text/xml");
				_xmlHttp.setRequestHeader("Depth", "0");
				_xmlHttp.setRequestHeader("Translate", "f");
				_xmlHttp.setRequestHeader("Brief", "f");

				#region request
				var proccessInstruction = soapDoc.createProcessingInstruction("xml", @"version='1.0' encoding='UTF-8'");
				soapDoc.appendChild(proccessInstruction);

				var root = soapDoc.createNode(1, "a:propfind", "DAV:");
				soapDoc.appendChild(root);

				if (useBPropfind)
				{
					var target = soapDoc.createNode(1, "a:target", "DAV:");
					// Every href becomes a DAV:href inside one DAV:target, so the server answers
					// for all of them in a single multistatus.
					foreach (string href in hrefs)
					{
						var hrefEl = soapDoc.createNode(1, "a:href", "DAV:");
						hrefEl.text = href;
						target.appendChild(hrefEl);
					}
					root.appendChild(target);
				}

				var propRoot = soapDoc.createNode(1, "a:prop", "DAV:");

                for (int i = 0; i < props.Count; i++)
				{
				    var prop = props[i];
					// XmlConvert.EncodeName escapes characters not allowed in XML names while
					// keeping the prefix colon, giving names such as "a:displayname".
					string propStr = XmlConvert.EncodeName(ReplaceNamespace(prop, _namespaces));
					// A property whose namespace isn't in the table gets an empty namespace URI.
					string propNamespace = ExtractPropNamespace(prop, _namespaces);
					IXMLDOMNode propNode = soapDoc.createNode(1, propStr, propNamespace);
					propRoot.appendChild(propNode);
				}

				root.appendChild(propRoot);
				#endregion

				if (Log.LoggingLevel == LogLevel.Debug)
				{
					if (hrefs != null && hrefs.Count > 0)
					{
						string tmpDebugDumpFile = "";
						try
						{
							// The dump file name comes from the first href's parent path with
							// slashes turned into underscores; failures here are only logged.
							string tmpstr = hrefs[0].Substring(0, hrefs[0].LastIndexOf('/'));
							if (!Directory.Exists(_destFolder + @"\Debug")) Directory.CreateDirectory(_destFolder + @"\Debug");
							tmpDebugDumpFile = _destFolder + @"\Debug\BPropFindIN_" + tmpstr.Replace("http://", "").Replace("/", "_").Replace(@"\", "_") + ".xml";
							soapDoc.save(tmpDebugDumpFile);
						}
						catch (Exception e)
						{
							Log.WriteLine(LogLevel.Verbose, this, "{0} - Failed to write DebugDump to: {1}", e.Message, tmpDebugDumpFile);
						}
					}
				}

				Log.WriteLine(LogLevel.Debug, LOG_NAME, "Sending {0} Web Request to '{1}'. XML: {2}", (useBPropfind ? METHOD_BPROPFIND : METHOD_PROPFIND), rootHref, soapDoc.xml);
				Log.WriteLine(LogLevel.Debug, SAFE_LOG_NAME, "Sending {0} Web Request", (useBPropfind ? METHOD_BPROPFIND : METHOD_PROPFIND));
				// Checked before and after send so a stop returns null, which callers treat the
				// same as a failed request.
				if (_psi.StopSignaled) return null;
				_xmlHttp.send(soapDoc);

				if (_psi.StopSignaled) return null;

				int statusCode = _xmlHttp.status;
				// The reply is loaded into the request document, replacing the request.
				if (statusCode == 207)
				{
					soapDoc.load(_xmlHttp.responseStream);

					if (Log.LoggingLevel == LogLevel.Debug)
					{
						string tmpDebugDumpFile = string.Empty;
						try
						{
							if (!Directory.Exists(_destFolder + @"\Debug")) Directory.CreateDirectory(_destFolder + @"\Debug");
							tmpDebugDumpFile = _destFolder + @"\Debug\SPSbpropfindDbg" + Environment.TickCount + ".xml";
							soapDoc.save(tmpDebugDumpFile);
						}
						catch (Exception e)
						{
							Log.WriteLine(LogLevel.Verbose, this, "Failed to write DebugDump to: {0}", tmpDebugDumpFile, e);
						}
					}

					return soapDoc;
				}

				throw new SPS2001ExporterException("{1} request failed with status: {0}", statusCode, (useBPropfind ? METHOD_BPROPFIND : METHOD_PROPFIND));
			}
			catch (Exception e)
			{
				Log.WriteLine(LOG_NAME, "BPropFind FAILED in '{0}'", rootHref, e);
				Log.WriteLine(SAFE_LOG_NAME, "BPropFind FAILED!", e);
			}
			return null;
		}

		#endregion

		#region Get Functions
		/// <summary>
		/// Searches the workspace schema folder for dictionary and property definitions and
		/// converts them with SPSProperties.xsl; returns null when the search fails.
		/// </summary>
		private DOMDocument60Class GetSPSWrokspaceProperties()
		{
			Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Getting workspace Properties");
			Log.WriteLine(LogLevel.Verbose, SAFE_LOG_NAME, "Getting workspace Properties");

			string sql =
				string.Format("SELECT \"DAV:uid\", \"DAV:displayname\", " +
							  "\"DAV:contentclass\", cast(\"DAV:getlastmodified\" as 'dateTime.tz'), " +
							  "cast(\"DAV:creationdate\" as 'dateTime.tz'), \"urn:schemas-microsoft-com:office:office#Title\", " +
							  "\"urn:schemas-microsoft-com:office:office#Description\", \"urn:schemas-microsoft-com:xml-data#name\", " +
							  "\"urn:schemas-microsoft-com:datatypes#type\", " +
							  "cast(\"urn:schemas-microsoft-com:exch-data:isrequired\" as 'boolean'), " +
							  "cast(\"urn:schemas-microsoft-com:exch-data:ismultivalued\" as 'boolean'), " +
							  "\"urn:schemas-microsoft-com:publishing:isrestricted\", " +
							  "\"urn:schemas-microsoft-com:publishing:extended-type\", " +
							  "\"urn:schemas-microsoft-com:publishing:dictionaryvalues\", " +
							  "\"urn:schemas-microsoft-com:exch-data:dictionary\" FROM SCOPE('SHALLOW TRAVERSAL OF \"{0}/system/schema\"') " +
							  "WHERE \"DAV:contentclass\" = 'urn:content-classes:dictionary' OR \"DAV:contentclass\" = 'urn:content-classes:propertydef'", _workspaceHref);

			// The default 40000-row cap applies here.
			var propertiesXml = SearchSPS(sql);
			if (propertiesXml == null)
				return null;

			DOMDocument60Class propertiesOut = Transform2(propertiesXml, @"SPSProperties.xsl");
			Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Succeeded to retrieve Workspace Properties");
			Log.WriteLine(LogLevel.Verbose, SAFE_LOG_NAME, "Succeeded to retrieve Workspace Properties");

			return propertiesOut;
		}

		/// <summary>
		/// Needs _propertiesXML to be already loaded, since a clone of it is attached for the
		/// stylesheet; Export calls this after the properties are read.
		/// </summary>
		private DOMDocument60Class GetSPSContentClasses()
		{
			Log.WriteLine(LogLevel.Verbose, SAFE_LOG_NAME, "Getting Content Classes");
			Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Getting Content Classes");
			string sql =
				string.Format("SELECT \"DAV:uid\", \"DAV:contentclass\", \"DAV:displayname\", \"urn:schemas-microsoft-com:publishing:propertyorder\", " +
							  "cast(\"DAV:getlastmodified\" as 'dateTime.tz'), cast(\"DAV:creationdate\" as 'dateTime.tz'), " +
							  "\"urn:schemas-microsoft-com:office:office#Title\", \"urn:schemas-microsoft-com:office:office#Description\", " +
							  "\"urn:schemas-microsoft-com:xml-data#name\", \"urn:schemas-microsoft-com:xml-data#extends\" FROM " +
							  "SCOPE('SHALLOW TRAVERSAL OF \"{0}/system/schema\"') WHERE \"DAV:contentclass\" = 'urn:content-classes:contentclassdef' ",
				_workspaceHref);

			DOMDocument60Class contentClasses = SearchSPS(sql);
			if (contentClasses == null)
				return null;

			// Appending the property definitions to the search reply lets SPSContentClass.xsl
			// resolve each class's property references.
			contentClasses.documentElement.appendChild(_propertiesXML.documentElement.cloneNode(true));
			DOMDocument60Class contentClassesOut = Transform2(contentClasses, @"SPSContentClass.xsl");
			DOMDocument60Class folderPropertySet = new DOMDocument60Class();
			// A fixed property set for folders; Export later fills it with the folder properties
			// through InsertAdditionalPropsToPropertySets.
			folderPropertySet.loadXML(@"<propertySet name=""SPS1Folder"" description=""folder property set"" forFolder=""true""><property id=""enhancedFolder""/></propertySet>");
			contentClassesOut.documentElement.appendChild(folderPropertySet.documentElement.cloneNode(true));
			Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Getting Content Classes Succeeded");
			return contentClassesOut;
		}

		/// <summary>
		/// Deep SEARCH for every folder under folderUrl; exploration uses only the number of result
		/// nodes, for progress.
		/// </summary>
		public DOMDocument60Class GetAllSPSFoldersXML(string folderUrl)
		{
			const string searchAllSpsFoldersSql = @"SELECT ""DAV:href"" FROM SCOPE('deep traversal  of ""{0}""') WHERE ""DAV:isfolder"" = true";
			string sql = string.Format(searchAllSpsFoldersSql, folderUrl);
			return SearchSPS(sql);
		}

		private DOMDocument60Class GetSPSRootFolderXML(string folderHref)
		{         
			// The href must contain a '/', or Substring gets a negative length and throws.
			string query = folderHref.Substring(0, folderHref.LastIndexOf('/'));
			return GetSPSSubFoldersXML(query, folderHref);
		}

		private DOMDocument60Class GetSPSSubFoldersXML(string folderHref)
		{
			return GetSPSSubFoldersXML(folderHref, _documentsRootHref);
		}

		/// <summary>
		/// Lists the direct sub-folders of folderHref with SELECT_SUB_FOLDERS_SQL, attaches the
		/// content classes, and converts the result with SPSFolder.xsl; because parameters are
		/// passed, Transform2 also merges PKMCDO folder properties.
		/// </summary>
		private DOMDocument60Class GetSPSSubFoldersXML(string folderHref, string rootHref)
		{
			Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Calling GetSPSSubFoldersXML( '{0}' , '{1}' )", folderHref, rootHref);
			Log.WriteLine(LogLevel.Verbose, SAFE_LOG_NAME, "Calling GetSPSSubFoldersXML");
			// The href is decoded before being put into the SCOPE clause.
			string sql = String.Format(SELECT_SUB_FOLDERS_SQL, UrlDecode(folderHref));
			DOMDocument60Class subFoldersXml = SearchSPS(sql);
			if (subFoldersXml == null)
				return null;

			// Requires _contentClassesXML to be loaded; the stylesheet reads the content classes
			// from this attached copy.
			subFoldersXml.documentElement.appendChild(_contentClassesXML.documentElement.cloneNode(true));

			if (Log.LoggingLevel == LogLevel.Debug)
			{
				string tmpDebugDumpFile = "";
				try
				{
					if (!Directory.Exists(_destFolder + @"\Debug")) Directory.CreateDirectory(_destFolder + @"\Debug");
					tmpDebugDumpFile = _destFolder + @"\Debug\Folder_" + folderHref.Replace("http://", "").Replace("/", "_") + ".xml";
					// Debug dumps are skipped for paths longer than 247 characters, which the file
					// APIs would reject.
					if (tmpDebugDumpFile.Length <= 247)
					{
						subFoldersXml.save(tmpDebugDumpFile);
					}
				}
				catch (Exception e)
				{
					Log.WriteLine(LogLevel.Verbose, this, "{0} - Failed to write DebugDump to: {1}", e.Message, tmpDebugDumpFile);
				}
			}

			DOMDocument60Class outXml;

			// documentsRootPath lets the stylesheet compare listed hrefs against the documents
			// root.
			outXml = Transform2(subFoldersXml, @"SPSFolder.xsl",
				"documentsRootPath", _documentsRootPath);

			Log.WriteLine(LogLevel.Verbose, LOG_NAME, "GetSPSSubFoldersXML Succeeded.");
			Log.WriteLine(LogLevel.Verbose, SAFE_LOG_NAME, "GetSPSSubFoldersXML Succeeded.");

			return outXml;
		}

		/// <summary>
		/// Runs a shallow search for non-folder items in one folder, asking for the fixed columns
		/// plus every defined property. The reply goes through SPSDocument.xsl, and content classes
		/// are then swapped for profile titles by SetProfileName.
		/// </summary>
		private DOMDocument60Class GetSPSDocuments(string folderHref)
		{
			Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Calling GetSPSDocuments for folder '{0}'", folderHref);
			Log.WriteLine(LogLevel.Verbose, SAFE_LOG_NAME, "Getting SPSDocuments from specific folder");

			// {0} takes the comma-led property list and {1} the decoded folder href.
			string sql = String.Format(SELECT_DOCUMENTS_SQL, _propertyList, UrlDecode(folderHref));
			// The evaluation mode caps each folder at 10 documents.
			DOMDocument60Class documents = SearchSPS(sql, _evalVer ? "10" : "40000");
			if (documents == null)
				return null;

			documents.documentElement.appendChild(_propertiesXML.documentElement.cloneNode(true));

			if (Log.LoggingLevel == LogLevel.Debug)
			{
				string tmpDebugDumpFile = "";
				try
				{
					if (!Directory.Exists(_destFolder + @"\Debug")) Directory.CreateDirectory(_destFolder + @"\Debug");
					tmpDebugDumpFile = _destFolder + @"\Debug\" + folderHref.Replace("http://", "").Replace("/", "_") + ".xml";
					if (tmpDebugDumpFile.Length <= 247)
					{
						documents.save(tmpDebugDumpFile);
					}
				}
				catch (Exception e)
				{
					Log.WriteLine(LogLevel.Verbose, this, "{0} - Failed to write DebugDump to: {1}", e.Message, tmpDebugDumpFile);
				}
			}

			// physicalRootPath is "./FileStore" with trailing slashes removed; the stylesheet
			// builds each document's physicalPath under it.
			DOMDocument60Class documentsOutXml = Transform2(documents, @"SPSDocument.xsl",
				"physicalRootPath", FILE_SYSTEM_ROOT.TrimEnd(StringSplits.Slashes),
				"documentsRootPath", _documentsRootPath, "doXmlNameDecode", "1");
			SetProfileName(documentsOutXml);

			Log.WriteLine(LogLevel.Verbose, LOG_NAME, "GetSPSDocuments Succeeded");
			Log.WriteLine(LogLevel.Verbose, SAFE_LOG_NAME, "Get SPSDocuments Succeeded");

			return documentsOutXml;
		}

		/// <summary>
		/// Runs the content-class search again and replaces each document's DAV:contentclass value
		/// with the Title of the class whose xml-data name matches. A failed search makes
		/// setProperty throw, so the catch adds a warning and the documents keep their raw class
		/// names.
		/// </summary>
		private void SetProfileName(DOMDocument60Class targetDoc)
		{
			//Gets a list of Profiles (Data Classes)
			string sql = string.Format("SELECT \"DAV:uid\", \"DAV:contentclass\", \"DAV:displayname\", \"urn:schemas-microsoft-com:publishing:propertyorder\", " +
									   "cast(\"DAV:getlastmodified\" as 'dateTime.tz'), cast(\"DAV:creationdate\" as 'dateTime.tz'), " +
							  "\"urn:schemas-microsoft-com:office:office#Title\", \"urn:schemas-microsoft-com:office:office#Description\", " +
							  "\"urn:schemas-microsoft-com:xml-data#name\", \"urn:schemas-microsoft-com:xml-data#extends\" FROM " +
							  "SCOPE('SHALLOW TRAVERSAL OF \"{0}/system/schema\"') WHERE \"DAV:contentclass\" = 'urn:content-classes:contentclassdef' ",
			        _workspaceHref);


			// Issued on every call, once per folder and per version batch.
			DOMDocument60Class profiles = SearchSPS(sql);
			try
			{
				profiles.setProperty("SelectionNamespaces", @"xmlns:a=""DAV:"" xmlns:e=""urn:schemas-microsoft-com:office:office"" xmlns:g=""urn:schemas-microsoft-com:xml-data""");
				foreach (IXMLDOMNode documentNode in targetDoc.selectNodes("documents/document"))
				{
					if (_psi.StopSignaled) return;
					var contentClassNode = documentNode.selectSingleNode("property[@ref='DAV:contentclass']");
					if (contentClassNode != null)
					{
						// The class name is placed inside the XPath literal, so it is matched
						// exactly.
						IXMLDOMNode foundProfile = profiles.selectSingleNode(String.Format("/a:multistatus/a:response/a:propstat/a:prop/g:name[.='{0}']", contentClassNode.text));
						if (foundProfile != null)
						{
							IXMLDOMNode profileTitle = foundProfile.parentNode.selectSingleNode("e:Title");
							if (profileTitle != null)
							{
								// The property keeps its ref but now holds the readable profile
								// title.
								contentClassNode.text = profileTitle.text;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.WriteLine(LOG_NAME, "FAILED to get Profile name.", e);
				UpdateStaus(ExecutionReportEntryType.Warning, string.Format("FAILED to get Profile name.\r\n{0}.", e.Message));
			}
		}


		/// <summary>
		/// Fetches properties for a given list of hrefs, in practice version hrefs, with one
		/// BPROPFIND and converts them like folder documents; returns null when the request fails.
		/// </summary>
		private DOMDocument60Class GetSPSDocuments(StringCollection documentList)
		{
			string docs = "";
			if (documentList != null && documentList.Count > 0)
			{
				foreach (string doc in documentList)
				{
					docs += doc + "\r\n";
				}
			}
			Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Calling GetSPSDocuments for files: '{0}'", docs);
			Log.WriteLine(LogLevel.Verbose, SAFE_LOG_NAME, "Calling GetSPSDocuments");

			// _propertiesCollection must already hold the property names and _namespaces their
			// prefixes.
			DOMDocument60Class files = BPropFind(documentList, _propertiesCollection);
			if (files == null)
				return null;

			files.documentElement.appendChild(_propertiesXML.documentElement.cloneNode(true));
			DOMDocument60Class filesOutXml = Transform2(files, @"SPSDocument.xsl", "physicalRootPath", FILE_SYSTEM_ROOT.TrimEnd(StringSplits.Slashes),
				"documentsRootPath", _documentsRootPath, "doXmlNameDecode", "1");
			SetProfileName(filesOutXml);

			Log.WriteLine(LogLevel.Verbose, LOG_NAME, "GetSPSDocuments Succeeded");
			Log.WriteLine(LogLevel.Verbose, SAFE_LOG_NAME, "GetSPSDocuments Succeeded");

			return filesOutXml;
		}
		#endregion

		/// <summary>
		/// Example: two properties with ids A and B give ', "A", "B"'; the leading comma lets the
		/// text follow the last fixed column of the SELECT. No properties give "".
		/// </summary>
		private static string GetPropsStr(DOMDocument60Class propsXml)
		{
			StringBuilder propsStringBuilder = new StringBuilder();
			foreach (IXMLDOMNode property in propsXml.selectNodes("properties/property"))
			{
				propsStringBuilder.Append(", \"");
				propsStringBuilder.Append(property.attributes.getNamedItem("id").text);
				propsStringBuilder.Append("\"");
			}
			return propsStringBuilder.ToString();
		}

		/// <summary>
		/// Returns null until the property definitions are loaded; otherwise gives one entry per
		/// top-level property id.
		/// </summary>
		private StringCollection GetPropertiesCollection()
		{
			if (_propertiesXML == null)
				return null;

			StringCollection propertiesCollection = new StringCollection();
			foreach (IXMLDOMNode property in _propertiesXML.selectNodes("properties/property"))
			{
				propertiesCollection.Add(property.attributes.getNamedItem("id").text);
			}
			return propertiesCollection;
		}

		/// <summary>
		/// Gives each version of a document its own file. Example: "./FileStore/Docs/report.doc"
		/// becomes "./FileStore/Docs/report.&lt;guid&gt;.doc"; a name with no dot, or one whose
		/// only dot is first, gets ".&lt;guid&gt;" appended.
		/// </summary>
		private static string AddGuidToFileName(string fileName)
		{
			string fileExt = "";
			int dotIndex = fileName.LastIndexOf('.');
			// Requires dotIndex > 0 so a name starting with a dot keeps the whole name before the
			// GUID.
			if (dotIndex > 0)
			{
				fileExt = fileName.Substring(dotIndex);
				fileName = fileName.Substring(0, dotIndex);
			}
			return fileName + "." + Guid.NewGuid() + fileExt;
		}

		/// <summary>
		/// Handles one folder's documents in two phases. First, each document's version history is
		/// read; documents with versions are held back and their version hrefs collected, while the
		/// others are queued, given security and written straight to the temporary file. Second,
		/// the collected versions are fetched and written through GetDocListAndInsert, each as its
		/// own document entry.
		/// </summary>
		private void InsertDocumentsAndVersions(string folderHref, DOMDocument60Class spsDocumentsXml, bool insertToTheMainXml)
		{
			StringCollection allDocumentVersions = new StringCollection();

			try
			{
				Log.WriteLine(LogLevel.Debug, LOG_NAME, "Calling InsertDocumentsAndVersions in Folder", folderHref);
				Log.WriteLine(LogLevel.Debug, SAFE_LOG_NAME, "Calling InsertDocumentsAndVersions");
				// A null or broken document list ends in the outer catch, which reports an error
				// and skips the whole folder.
				if (spsDocumentsXml == null)
				{
					throw new NullReferenceException("Documents XML is NULL");
				}
				IXMLDOMNodeList documents = spsDocumentsXml.selectNodes(@"/documents/document");
				if (documents == null)
				{
					throw new SPS2001ExporterException("No Documents were found in Document XML");
				}
				foreach (IXMLDOMNode document in documents)
				{
					if (_psi.StopSignaled) return;
					string documentHref = "";
					bool versioned = false;
					try
					{
						documentHref = document.attributes.getNamedItem("href").text;
						if (string.IsNullOrEmpty(documentHref))
						{
							throw new SPS2001ExporterException("Invalid document Href");
						}

						// If the version lookup throws, versioned stays false and the document is
						// written as an unversioned file.
						var resourceVersions = GetDocumentVersions(documentHref);
						versioned = resourceVersions.Count > 0;
						foreach (var version in resourceVersions)
						{
							allDocumentVersions.Add(version);
						}
					}
					catch (Exception e)
					{
						Log.WriteLine(LOG_NAME, "FAILED to get versions of Document '{0}'.", documentHref, e);
						Log.WriteLine(SAFE_LOG_NAME, "FAILED to get versions of Document.", e);
						UpdateStaus(ExecutionReportEntryType.Error, string.Format("FAILED to get versions of Document '{0}'\r\n{1}.", folderHref, e.Message));
					}

					// Queuing runs before WriteRaw so a shortened physicalPath is already in the
					// XML that is written.
					if (insertToTheMainXml && !versioned)
					{
						AddDocsToDownloadAndFixPhysicalPath(document);
						try
						{
							ReadAndInsertDocumentSecurity(documentHref, document);
						}
						catch (Exception ex)
						{
							Log.WriteLine(LOG_NAME, "FAILED to read security of Document '{0}'.", documentHref, ex);
							Log.WriteLine(SAFE_LOG_NAME, "FAILED to read security of Document.", ex);
							UpdateStaus(ExecutionReportEntryType.Error, string.Format("FAILED to read security of Document '{0}'\r\n{1}.", documentHref, ex.Message));
						}
						// Written as raw markup, so the node's XML goes into the temporary file
						// unchanged.
						_docsXMLWriter.WriteRaw(document.xml);
					}
				}
			}
			catch (Exception e)
			{
				Log.WriteLine(LOG_NAME, "Error occurred during search for document versions in folder '{0}'.", folderHref, e);
				Log.WriteLine(SAFE_LOG_NAME, "Error occurred during search for document versions.", e);
				UpdateStaus(ExecutionReportEntryType.Error, string.Format("Error occurred during search for document versions in folder '{0}'\r\n{1}.", folderHref, e.Message));
				return;
			}

			try
			{
				Log.WriteLine(LogLevel.Debug, LOG_NAME, "InsertDocumentsAndVersions - retrieve properties of documents form version archive");
				Log.WriteLine(LogLevel.Debug, SAFE_LOG_NAME, "InsertDocumentsAndVersions - retrieve properties of documents form version archive");

				// Under 100 versions a single request is tried first; larger lists, or a failed
				// single request, fall back to chunks of 20, and a failing chunk is retried one
				// href at a time.
				if (allDocumentVersions.Count > 0)
				{
					bool retri = false;
					//reduce the search path query length for very big list of versions
					try
					{
						//avoid performance issues for big number of documents
						if (allDocumentVersions.Count < 100)
						{
							// retri marks that the one-shot request succeeded, so the chunk loop
							// is skipped.
							GetDocListAndInsert(allDocumentVersions);
							retri = true;
						}
					}
					catch (Exception e)
					{
						Log.WriteLine(LOG_NAME, "FAILED to retrieve Properties for full document list ({0}) in folder '{1}'.. Trying in chunks", allDocumentVersions.Count, folderHref, e);
						retri = false;
					}
					if (!retri)
					{
						int allcount = 0;
						int count = allDocumentVersions.Count;
						// Example: 45 versions give chunks 0-19, 20-39 and 40-44, with allcount
						// moving to 20, 40 and 45.
						const int CHUNK_SIZE = 20;
						do
						{
							StringCollection tmpversionCol = new StringCollection();
							//retrieve chunks for performance and simplicity issues
							int i = allcount;
							// allcount is set to where this loop stopped, so the next chunk starts
							// at the first href not yet sent.
							for (; i < Math.Min(allcount + CHUNK_SIZE, count); i++)
							{
								tmpversionCol.Add(allDocumentVersions[i]);
							}

							allcount = i;
							try
							{
								GetDocListAndInsert(tmpversionCol);
							}
							catch (Exception e)
							{
								string tmpstr = "";
								foreach (string allDocumentVersion in tmpversionCol)
								{
									tmpstr += allDocumentVersion + ", \r\n";
								}
								tmpstr = tmpstr.TrimEnd(StringSplits.NewLineCarrierReturn).TrimEnd(StringSplits.Space).TrimEnd(StringSplits.Comma);

								Log.WriteLine(LOG_NAME, "FAILED to extract properties for documents: '{0}'.\r\nTrying again One by One", tmpstr, e);
								Log.WriteLine(SAFE_LOG_NAME, "FAILED to extract properties for documents.\r\nTrying again One by One", e);
								// In one-by-one mode each href is retried alone, so one bad
								// version can't block the rest of its chunk.
								foreach (var documentVersion in tmpversionCol)
								{
									if (_psi.StopSignaled) break;
									try
									{
										var tmpSc = new StringCollection { documentVersion };
										GetDocListAndInsert(tmpSc);
									}
									catch (Exception exc)
									{
										Log.WriteLine(LOG_NAME, "FAILED to extract properties for document: '{0}'", documentVersion, exc);
										Log.WriteLine(SAFE_LOG_NAME, "FAILED to extract properties for specific document", exc);
										UpdateStaus(ExecutionReportEntryType.Error, string.Format("FAILED to extract properties for document: '{0}'\r\n{1}.", folderHref, exc.Message));
									}
								}
							}
						}
						while (allcount < count);
					}
				}
				Log.WriteLine(LogLevel.Debug, LOG_NAME, "InsertDocumentsAndVersions finished successfully");
				Log.WriteLine(LogLevel.Debug, SAFE_LOG_NAME, "InsertDocumentsAndVersions finished successfully");
			}
			catch (Exception e)
			{
				Log.WriteLine(LOG_NAME, "Error occurred during extraction of properties of document versions in folder '{0}'.", folderHref, e);
				Log.WriteLine(SAFE_LOG_NAME, "Error occurred during extraction of properties of document versions.", e);
				UpdateStaus(ExecutionReportEntryType.Error, string.Format("Error occurred during extraction of properties of document versions in folder '{0}'\r\n{1}.", folderHref, e.Message));
			}
		}

		/// <summary>
		/// Writes version entries for a batch of hrefs. Each entry gets a GUID in its file name, a
		/// userLogonName property, its permissions and a download queue slot before being written.
		/// Any exception goes up to InsertDocumentsAndVersions, which retries in smaller batches.
		/// </summary>
		private void GetDocListAndInsert(StringCollection docList)
		{
			if (docList == null || docList.Count == 0) return;

			var documentVersions = GetSPSDocuments(docList);
			if (documentVersions == null)
			{
				throw new SPS2001ExporterException("FAILED to extract properties of document versions");
			}
			IXMLDOMNodeList documentVersionsNodesList = documentVersions.selectNodes(@"/documents/document");
			if (documentVersionsNodesList == null)
			{
				throw new SPS2001ExporterException("No documents was returned form Search for properties of document versions.");
			}
			foreach (IXMLDOMNode node in documentVersionsNodesList)
			{
				if (_psi.StopSignaled) return;
				// Versions of one document share a name, so the GUID keeps their files apart.
				string filePath = node.attributes.getNamedItem("physicalPath").text;
				filePath = AddGuidToFileName(filePath);
				node.attributes.getNamedItem("physicalPath").text = filePath;
				string userLogonName = GetNodeTextOrEmpty(node, "property[@ref='urn:schemas-microsoft-com:publishing:User']");
				string userLogonDomain = GetNodeTextOrEmpty(node, "property[@ref='urn:schemas-microsoft-com:publishing:Domain']");
				IXMLDOMNode propUser = node.ownerDocument.createElement("property");
				var attribute = (IXMLDOMAttribute)node.ownerDocument.createAttribute("ref");
				attribute.value = "userLogonName";
				propUser.attributes.setNamedItem(attribute);
				propUser.text = userLogonDomain.Length == 0 ? userLogonName : userLogonDomain+@"\"+ userLogonName;
				node.appendChild(propUser);

				// The entry's third attribute is read as the document path used for the security
				// lookup.
				var documentPath = node.attributes.get_item(2).nodeValue;
				if (documentPath != null)
				{
					ReadAndInsertDocumentSecurity(documentPath.ToString(), node);
				}
				AddDocsToDownloadAndFixPhysicalPath(node);
				_docsXMLWriter.WriteRaw(node.xml);
			}
		}

		/// <summary>
		/// Builds a GUID name in the temp folder without creating the file; the fallback creates an
		/// empty temp file, which the XmlTextWriter then overwrites.
		/// </summary>
		private static string GetTempFileName()
		{
			try
			{
				var strTempFileName = Path.GetTempPath();
				Guid myGuid = Guid.NewGuid();
				return Path.Combine(strTempFileName, myGuid.ToString());
			}
			catch (Exception)
			{
				return Path.GetTempFileName();
			}
		}
		/// <summary>
		/// Lists the root folder, counts all folders for progress, opens the temporary documents
		/// writer and explores each listed top-level folder. Returns false when the root listing
		/// fails; other exceptions are reported and rethrown to Export.
		/// </summary>
		private bool ExploreSPS()
		{
			try
			{
				UpdateStaus(string.Format("Exploring folders '{0}'", _documentsRootHref), 0.02);
				// Reset per run so the folder numbers in the logs start again from 1.
				_subFolderCount = 0;
				_foldersXML = GetSPSRootFolderXML(_documentsRootHref);
				if (_foldersXML == null)
					return false;

				var allSubFolders = GetAllSPSFoldersXML(_documentsRootHref);
				// A failed count query leaves 1 as the total, so progress quickly reaches the 0.5
				// cap.
				_allFolderNumberInRoot = allSubFolders == null ? 1 : allSubFolders.documentElement.childNodes.length;

				UpdateStaus(string.Format("Exporting properties of documents in '{0}'", _documentsRootHref));

				_documentsToDownload = new List<DocumentInfo>();
				_docsXMLTempFile = GetTempFileName();
				// The writer has to be open before any folder is explored, since every document is
				// written to it.
				_docsXMLWriter = new XmlTextWriter(_docsXMLTempFile, Encoding.UTF8);
				_docsXMLWriter.WriteStartElement("documents");

				foreach (IXMLDOMNode folder in _foldersXML.selectNodes("/folders/folder"))
				{
					if (_psi.StopSignaled) break;
					string folderHref = folder.attributes.getNamedItem("href").text;
					// A stop signal ends the loop early, but the documents element is still closed
					// so the temporary file stays well-formed.
					if (!ExploreSPSFoldersRec(folderHref, folder, true))
					{
						return false;
					}
				}

				_docsXMLWriter.WriteEndElement();
				_docsXMLWriter.Flush();
				_docsXMLWriter.Close();
				return true;
			}
			catch (Exception e)
			{
				Log.WriteLine(LOG_NAME, "FAILED exploring SPS1 root folder", e);
				Log.WriteLine(SAFE_LOG_NAME, "FAILED exploring SPS1 root folder", e);
				UpdateStaus(ExecutionReportEntryType.Error, "Failed to export root SPS2001 folder");
				throw;
			}
		}

		/// <summary>
		/// Explores one folder: reads its permissions when needed, lists its sub-folders, writes
		/// its documents, then recurses into the sub-folders and moves each into folderNode.
		/// Failures are reported and the method still returns true, so the rest of the export
		/// continues without this folder's documents or sub-folders.
		/// </summary>
		private bool ExploreSPSFoldersRec(string folderHref, IXMLDOMNode folderNode, bool rootFolder)
		{
			_subFolderCount++;
			_currentFolderCount++;
			DOMDocument60Class spsFoldersXml;

			try
			{
				Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Calling ExploreSPSFoldersRec for folder '{0}' - nr: {1}", folderHref, _subFolderCount);
				Log.WriteLine(LogLevel.Verbose, SAFE_LOG_NAME, "Calling ExploreSPSFoldersRec for folder nr: {0}", _subFolderCount);
				if (folderHref == null)
				{
					throw new NullReferenceException("folderHref");
				}
				if (folderNode == null)
				{
					throw new NullReferenceException("folderNode");
				}

				// The root folder always gets its own permissions; other folders get them only
				// when inheritSecurity is "false". The non-short-circuit '|' evaluates both sides,
				// so a missing attribute throws even for the root.
				if (folderNode.attributes.getNamedItem("inheritSecurity").text == "false" | rootFolder)
				{
					ReadAndInsertFolderSecurity(folderHref, folderNode);
				}

				// Example: folder 10 of 40 gives 0.02 + 10 * 0.48 / 40 = 0.14; exploration uses
				// the range 0.02 to 0.5.
				double progress = 0.02 + _currentFolderCount * 0.48 / _allFolderNumberInRoot;
				if (progress > 0.5) progress = 0.5;
				UpdateStaus(string.Format("Exploring folders '{0}'", UrlDecode(folderHref)), progress);
				// A null listing is only logged here; the second phase then fails on it and
				// reports that the sub-folders were not extracted.
				spsFoldersXml = GetSPSSubFoldersXML(folderHref);
				if (spsFoldersXml == null)
				{
					Log.WriteLine(LogLevel.Info, this, "ExploreSPSFoldersRec: spsFoldersXml is NULL");
				}

				UpdateStaus(string.Format("Exporting properties of documents in '{0}'", UrlDecode(folderHref)));
				DOMDocument60Class spsDocumentsXml = GetSPSDocuments(folderHref);

				if (spsDocumentsXml == null)
				{
					Log.WriteLine(LogLevel.Info, this, "ExploreSPSFoldersRec: spsDocumentsXml is NULL");
				}
				InsertDocumentsAndVersions(folderHref, spsDocumentsXml, true);

				Log.WriteLine(LogLevel.Debug, LOG_NAME, "ExploreSPSFoldersRec for folder '{0}' finished successfully", folderHref);
				Log.WriteLine(LogLevel.Debug, SAFE_LOG_NAME, "ExploreSPSFoldersRec finished successfully");
			}
			catch (Exception e)
			{
				Log.WriteLine(LOG_NAME, "FAILED to explore Folder '{0}' - nr: {1}", folderHref, _subFolderCount, e);
				Log.WriteLine(SAFE_LOG_NAME, "FAILED to explore Folder nr:{0}", _subFolderCount, e);
				if (folderHref != null)
				{
					UpdateStaus(ExecutionReportEntryType.Error, string.Format("Error occurred during exploration of folder '{0}'.The folder's and sub-folders' documents were not extracted.", folderHref));
				}
				_psi.Update(0, string.Format("Error occurred in {0}. {1}", folderHref, e));
				return true; //Export should continue and skip documents in folder
			}

			// Explore sub-folders:
			try
			{
                // Uses the listing read in the first phase, so the sub-folder set is fixed before
                // any recursion starts.
                DOMDocument60Class subFolders = spsFoldersXml;

				// Selecting the nodes first matters: each appendChild below moves a node out of
				// this listing into the main folder tree.
				foreach (IXMLDOMNode folder in subFolders.selectNodes(@"/folders/folder"))
				{
					if (_psi.StopSignaled) break;
					string subFolderHref = folder.attributes.getNamedItem("href").text;
					if (rootFolder)
					{
						string subUrlDecode = UrlDecode(subFolderHref);
						string subfile = subUrlDecode;
						subfile = subfile.Substring(subfile.LastIndexOf('/') + 1);
						// Applied only to direct children of the root. A folder is skipped when
						// its last path segment sorts before the start (case-insensitive), or
						// sorts after the end. The exception is when its lower-cased first character,
						// as a string, equals the lower-cased end. With end "m", "mango" sorts after
						// "m" but is kept because it starts with "m". "Nova" is skipped. A null or
						// empty bound disables that side.
						if (!(string.IsNullOrEmpty(_folderNameRangeStart)) && String.Compare(subfile, _folderNameRangeStart, StringComparison.InvariantCultureIgnoreCase) < 0 || (!(string.IsNullOrEmpty(_folderNameRangeEnd)) && String.Compare(subfile, _folderNameRangeEnd, StringComparison.InvariantCultureIgnoreCase) > 0 && subfile[0].ToString().ToLower().CompareTo(_folderNameRangeEnd.ToLower()) != 0))
						{
							Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Folder '{0}' was ignored. Outside of the specified folder name range", subUrlDecode);
							continue;
						}
					}
					// Recursion runs before the node is moved, so the child's own sub-folders are
					// already under it when it is attached.
					if (!ExploreSPSFoldersRec(subFolderHref, folder, false))
					{
						throw new SPS2001ExporterException("ExploreSPSFoldersRec FAILED!");
					}
					// Folders skipped by the name range are never appended, so they are missing
					// from the folders output and from the local folder tree.
					folderNode.appendChild(folder);
				}
			}
			catch (Exception e)
			{
				Log.WriteLine(LOG_NAME, "FAILED to explore SubFolders of Folder '{0}' - nr:{1}", folderHref, _subFolderCount, e);
				Log.WriteLine(SAFE_LOG_NAME, "FAILED to explore SubFolders of Folder nr:{0}", _subFolderCount, e);
				UpdateStaus(ExecutionReportEntryType.Error, "Failed during exploration of sub-folders of folder: '" + folderHref + "'. Sub-folders' documents were not extracted.");
				_psi.Update(0, string.Format("Error occurred in {0}. {1}", folderHref, e));
				return true; //Export should continue and skip this folders sub folders
			}

			if (!_psi.StopSignaled)
			{
				Log.WriteLine(LogLevel.Verbose, LOG_NAME, "ExploreSPSFoldersRec finished successfully for folder '{0}' - nr: {1}", folderHref, _subFolderCount);
				Log.WriteLine(LogLevel.Verbose, SAFE_LOG_NAME, "ExploreSPSFoldersRec finished successfully for folder nr: {0}", _subFolderCount);
			}

			return true;
		}

		/// <summary>
		/// Opens the folder through PKMCDO and merges its four role lists into one mask per user id
		/// by OR-ing bits. Example: a user listed as Author and Reader ends with Authors | Readers.
		/// A stop signal returns the permissions gathered so far.
		/// </summary>
		private Dictionary<string, SPS01RoleMask> ReadFolderPermissions(string folderPath)
		{
			KnowledgeFolder folder = new KnowledgeFolderClass();
			var permissions = new Dictionary<string, SPS01RoleMask>();

			string folderHref = UrlDecode(folderPath);
			// The path is URL-decoded before PKMCDO opens it; a missing folder throws to the
			// caller.
			folder.DataSource.Open(folderHref, null, ConnectModeEnum.adModeRead, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenSource, null, null);

			#region Security

			// Add all users of including groups.
			// We do it in a such way to avoid duplication of users (if exists) and 
			// avoid losing of permissions.
			foreach (object approver in (object[])folder.Approvers)
			{
				if (_psi.StopSignaled) return permissions;
				SPS01RoleMask pv;
				permissions.TryGetValue(approver.ToString(), out pv);
				// TryGetValue leaves pv at zero for a new user, so the OR sets just this role's
				// bit.
				permissions[approver.ToString()] = SPS01RoleMask.Approvers | pv;
			}
			foreach (object author in (object[])folder.Authors)
			{
				if (_psi.StopSignaled) return permissions;
				SPS01RoleMask pv;
				permissions.TryGetValue(author.ToString(), out pv);
				permissions[author.ToString()] = SPS01RoleMask.Authors | pv;
			}
			foreach (object coordinator in (object[])folder.Coordinators)
			{
				if (_psi.StopSignaled) return permissions;
				SPS01RoleMask pv;
				permissions.TryGetValue(coordinator.ToString(), out pv);
				permissions[coordinator.ToString()] = SPS01RoleMask.Coordinators | pv;
			}
			foreach (object reader in (object[])folder.Readers)
			{
				if (_psi.StopSignaled) return permissions;
				SPS01RoleMask pv;
				permissions.TryGetValue(reader.ToString(), out pv);
				permissions[reader.ToString()] = SPS01RoleMask.Readers | pv;
			}
			#endregion
			return permissions;
		}

		/// <summary>
		/// reads the document security
		/// </summary>
		/// <remarks>
		/// could access PKMCDO objects with impersonation only
		/// </remarks>
		/// <param name="documentPath"></param>
		/// <param name="document">document node</param>
		private void ReadAndInsertDocumentSecurity(string documentPath, IXMLDOMNode document)
		{
			// Starts from the parent folder's role masks, removes every user on the document's
			// NoAccess list, and writes the rest as permission elements under the document. The
			// PKMCDO calls run while impersonating the export credentials, and the impersonation
			// ends when the using block is disposed.
			using (UserImpersonation userImp = new UserImpersonation())
			{
				// Impersonation wraps every PKMCDO call below, including the folder lookup.
				userImp.ImpersonateUser(UserImpersonation.CreateCredential(_username, _password));

				KnowledgeDocument file = new KnowledgeDocumentClass();
				string fileDecodedHref = UrlDecode(documentPath);
				file.DataSource.Open(fileDecodedHref, null, ConnectModeEnum.adModeRead, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenSource, null, null);


				// Documents inherit their parent folder's roles here; no per-document grants are
				// read.
				var permissions = ReadFolderPermissions(file.ParentName);

				#region denials
				try
				{
					// A denied user is removed entirely rather than losing single bits.
					foreach (object deniedUser in (object[])file.NoAccess)
					{
						if (permissions.ContainsKey(deniedUser.ToString()))
						{
							permissions.Remove(deniedUser.ToString());
						}
					}
					IXMLDOMElement docSecurity = document.ownerDocument.createElement("permissions");
					foreach (var pair in permissions)
					{
						// A stop returns before the permissions element is attached, so the
						// document keeps no partial list.
						if (_psi.StopSignaled) return;
						string userId = pair.Key;
						if (!_globalUserCollection.Contains(userId))
						{
							_globalUserCollection.Add(userId);
						}

						IXMLDOMElement permission = document.ownerDocument.createElement("permission");
						permission.setAttribute("entityType", "user");
						permission.setAttribute("entityRef", userId);
						permission.setAttribute("permissionType", "role");
						// The mask is written as the role bits read as an unsigned number.
						permission.setAttribute("permissionMask", ((uint)pair.Value).ToString());
						docSecurity.appendChild(permission);
					}
					// A COMException anywhere in this block, for example while reading NoAccess,
					// skips this element and only logs.
					document.appendChild(docSecurity);
				}
				catch (COMException e)
				{
					Log.WriteLine(LOG_NAME, "Couldn't find any user who is denied to access '{0}'.", file.DisplayName, e);
				}
				#endregion
			}
		}

		/// <summary>
		/// reads the folder security
		/// </summary>
		/// <remarks>
		/// could access PKMCDO objects with impersonation only
		/// </remarks>
		/// <param name="folderPath"></param>
		/// <param name="folder">folder node</param>
		private void ReadAndInsertFolderSecurity(string folderPath, IXMLDOMNode folder)
		{
			// Same as the document case without the denial step: the folder's merged role masks
			// become its permissions element, read under impersonation.
			using (UserImpersonation userImp = new UserImpersonation())
			{
				userImp.ImpersonateUser(UserImpersonation.CreateCredential(_username, _password));

				#region Security
				// A stop while reading returns a partial map; the check below then leaves the
				// folder without a permissions element.
				var permissions = ReadFolderPermissions(folderPath);

				if (_psi.StopSignaled) return;
				IXMLDOMElement folderSecurity = folder.ownerDocument.createElement("permissions");
				foreach (var pair in permissions)
				{
					if (_psi.StopSignaled) return;
					string userId = pair.Key;
					if (!_globalUserCollection.Contains(userId))
					{
						_globalUserCollection.Add(userId);
					}

					IXMLDOMElement permission = folder.ownerDocument.createElement("permission");
					permission.setAttribute("entityType", "user");
					permission.setAttribute("entityRef", userId);
					permission.setAttribute("permissionType", "role");
					permission.setAttribute("permissionMask", ((uint)pair.Value).ToString());
					folderSecurity.appendChild(permission);
				}
				folder.appendChild(folderSecurity);
				#endregion
			}
		}
		/// <summary>
		/// A missing node makes selectSingleNode return null and .text throw, so absent properties
		/// read as "".
		/// </summary>
		private static string GetNodeTextOrEmpty(IXMLDOMNode node, string select)
		{
			try
			{
				return node.selectSingleNode(select).text;
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Asks the server for a document's version history with an INVOKE request. Each
		/// DAV:response href in the reply is returned as a version href. A status other than 200 or
		/// 207 is reported, and the empty document then yields no versions, so the caller treats
		/// the document as unversioned.
		/// </summary>
		private StringCollection GetDocumentVersions(string href)
		{
			Log.WriteLine(LogLevel.Debug, LOG_NAME, "Getting Versions of Document '{0}'", href);
			Log.WriteLine(LogLevel.Debug, SAFE_LOG_NAME, "Getting Versions of Document", href);
			DOMDocument60Class soapDoc = new DOMDocument60Class();
			// The request goes to the document's own href; exceptions from open or send propagate
			// to InsertDocumentsAndVersions.
			_xmlHttp.open("INVOKE", href, false, _username, _password);
			_xmlHttp.setRequestHeader("Connection", "Keep-Alive");
			_xmlHttp.setRequestHeader("content-type", "text/plain");
			_xmlHttp.setRequestHeader("Translate", "f");

			// The fixed request body is sent as plain text.
			_xmlHttp.send(GET_DOC_VERSIONS_REQUEST);

			int statusCode = _xmlHttp.status;
			Log.WriteLine(LogLevel.Debug, LOG_NAME, "INVOKE Web Request returned with Status Code '{0}'", statusCode);
			Log.WriteLine(LogLevel.Debug, SAFE_LOG_NAME, "INVOKE Web Request returned with Status Code '{0}'", statusCode);

			// Both 200 and 207 are accepted here, unlike SEARCH and PROPFIND, which need 207.
			if (statusCode == 207 || statusCode == 200)
			{
				soapDoc.load(_xmlHttp.responseStream);

				if (Log.LoggingLevel == LogLevel.Debug)
				{
					string tmpDebugDumpFile = "";
					try
					{
						tmpDebugDumpFile = _destFolder + @"\Debug\Ver_" + href.Replace("http://", "").Replace("/", "_") + ".xml";
						// If the file is under 248 chars, save the file:
						if (tmpDebugDumpFile.Length < 248)
						{
							if (!Directory.Exists(_destFolder + @"\Debug")) Directory.CreateDirectory(_destFolder + @"\Debug");
							soapDoc.save(tmpDebugDumpFile);
						}
					}
					catch (Exception e)
					{
						Log.WriteLine(LogLevel.Verbose, LOG_NAME, "{0} - Failed to write DebugDump to: {1}", e.Message, tmpDebugDumpFile);
					}
				}
			}
			else
			{
				UpdateStaus(ExecutionReportEntryType.Error, string.Format("Failed to list versions of document '{0}'", href));
				Log.WriteLine(LOG_NAME, "Failed to list versions of document '{0}'\r\nWebRequest returned with StatusCode", href, statusCode);
				Log.WriteLine(SAFE_LOG_NAME, "Failed to list versions of document");
			}


			StringCollection docVersions = new StringCollection();

			soapDoc.setProperty("SelectionNamespaces", @"xmlns:a=""DAV:"" xmlns:e=""urn:schemas-microsoft-com:publishing:""");
			// Every response element counts as one version, taken from its DAV:href.
			foreach (IXMLDOMNode document in soapDoc.selectNodes(@"/a:multistatus/a:response"))
			{
				docVersions.Add(document.selectSingleNode("a:href").text);
			}

			Log.WriteLine(LogLevel.Debug, LOG_NAME, "Found {0} version(s) for document '{1}'", docVersions.Count, href);
			Log.WriteLine(LogLevel.Debug, SAFE_LOG_NAME, "Found {0} version(s)", docVersions.Count);
			return docVersions;
		}

		/// <summary>
		/// Creates FileStore under the current directory, then mirrors the folder tree from
		/// _foldersXML; failing to create the root is reported and rethrown to Export.
		/// </summary>
		private void CreateFolderStruct()
		{
			Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Creating Folder Structure in local filesystem. Root is: '{0}'" , FILE_SYSTEM_ROOT);
			Log.WriteLine(LogLevel.Verbose, SAFE_LOG_NAME, "Creating Folder Structure in local filesystem");
			try
			{
				// _foldersXML must be built by exploration before this runs.
				if (!Directory.Exists(FILE_SYSTEM_ROOT)) Directory.CreateDirectory(FILE_SYSTEM_ROOT);
			}
			catch (Exception e)
			{
				Log.WriteLine(LOG_NAME, "FAILED to create root directory", e);
				Log.WriteLine(SAFE_LOG_NAME, "FAILED to create root directory", e);
				UpdateStaus(ExecutionReportEntryType.Error, "Failed to create root directory");
				throw;
			}
			IXMLDOMNode rootFolders = _foldersXML.selectSingleNode("/folders");
			CreateFoldersRec(rootFolders, FILE_SYSTEM_ROOT);
			Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Succeeded to create Folder Structure");
			Log.WriteLine(LogLevel.Verbose, SAFE_LOG_NAME, "Succeeded to create Folder Structure");
		}
		/// <summary>
		/// Creates one local folder per folder element, named by its "name" attribute, and recurses
		/// into it. A folder that can't be created, or whose path would be too long, is skipped
		/// together with its whole subtree.
		/// </summary>
		private void CreateFoldersRec(IXMLDOMNode folderNode, string path)
		{
			foreach (IXMLDOMNode folder in folderNode.selectNodes("folder"))
			{
				if (_psi.StopSignaled) return;
				string href = UrlDecode(folder.attributes.getNamedItem("href").text);
				string name = folder.attributes.getNamedItem("name").text;
				// The path uses the folder's name attribute, not its href, so the local tree
				// follows display names.
				string newFolderName = path + "/" + name;
				// TrimEnd with an empty array trims whitespace, so the warning fires when the
				// decoded href ends in whitespace.
				if (href != href.TrimEnd(new char[] { }))
				{
					UpdateStaus(ExecutionReportEntryType.Warning, string.Format("Trimmed folder name '{0}' to '{1}'", newFolderName, name));
				}
				// Example: a 200-character decoded path with a 50-character destination gives 250,
				// which is not below 248, so the folder and its children are not created.
				if (UrlDecode(newFolderName).Length + _destFolder.Length < 248)
				{
					try
					{
						// A name such as ".." that would resolve outside FileStore throws here,
						// becomes a warning, and the subtree is skipped.
						if (!IsUnderFileSystemRoot(UrlDecode(newFolderName)))
						{
							throw new SPS2001ExporterException("Folder path is outside of the file store");
						}
						Directory.CreateDirectory(UrlDecode(newFolderName));
					}
					catch (Exception e)
					{
						Log.WriteLine(LOG_NAME, "FAILED to create folder '{0}'", UrlDecode(newFolderName), e);
						Log.WriteLine(SAFE_LOG_NAME,  "FAILED to create folder", e);
						UpdateStaus(ExecutionReportEntryType.Warning, string.Format("Failed to create folder '{0}' ({1})", UrlDecode(newFolderName), e.Message));
						continue;
					}
					CreateFoldersRec(folder, newFolderName);
				}
			}
		}

		/// <summary>
		/// Resolves both paths against the current directory and compares case-insensitively. The
		/// root gets a trailing separator so "C:\Out\FileStore2\a" isn't taken as inside
		/// "C:\Out\FileStore\".
		/// </summary>
		private static bool IsUnderFileSystemRoot(string path)
		{
			string root = Path.GetFullPath(FILE_SYSTEM_ROOT).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Downloads with the shared XMLHTTP object; only status 200 writes a file, and any other
		/// status throws so ExportDocumentsToLocalPath can try another way.
		/// </summary>
		private void ExportDocumentXmlHttp(string source, string destination)
		{
			if (!IsUnderFileSystemRoot(UrlDecode(destination)))
			{
				throw new SPS2001ExporterException("Document path is outside of the file store");
			}
			_xmlHttp.open("GET", source, false, _username, _password);
			_xmlHttp.setRequestHeader("Connection", "Keep-Alive");
			_xmlHttp.setRequestHeader("translate", "f");
			// Missing.Value sends the GET with no body.
			_xmlHttp.send(Missing.Value);

			int status = _xmlHttp.status;

			if (status == 200)
			{
				FileStream fileStream = null;
				byte[] buffer = (byte[])_xmlHttp.responseBody;
				try
				{
                    // FileMode.Create overwrites an existing file; a null body leaves an empty
                    // file.
                    fileStream = new FileStream(UrlDecode(destination), FileMode.Create);

					if (buffer != null)
					{
						fileStream.Write(buffer, 0, buffer.Length);
					}
				}
				catch (Exception e)
				{
					Log.WriteLine(LOG_NAME, "Failed to save file to '{0}'", UrlDecode(destination), e);
					Log.WriteLine(SAFE_LOG_NAME, "Failed to save file", e);
					throw;
				}
				finally
				{
					if (fileStream != null)
						fileStream.Close();
				}
			}
			else
			{
				throw new SPS2001ExporterException("Failed to download file! StatusCode: {0}", status);
			}

			Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Succeed to download document using XmlHttp");
			Log.WriteLine(LogLevel.Verbose, SAFE_LOG_NAME, "Succeed to download document using XmlHttp");
		}

		/// <summary>
		/// Downloads through WebClient with credentials from UserImpersonation; DownloadFile throws
		/// a WebException on HTTP errors, which the caller handles.
		/// </summary>
		private void ExportDocumentWebClient(string source, string destination)
		{
			if (!IsUnderFileSystemRoot(UrlDecode(destination)))
			{
				throw new SPS2001ExporterException("Document path is outside of the file store");
			}
			using (WebClient w = new WebClient())
			{
				// Uses the same user and password as the XMLHTTP calls.
				w.Credentials = UserImpersonation.CreateCredential(_username, _password);
				w.Headers.Add("translate", "f");
				w.DownloadFile(source, UrlDecode(destination));
			}

			Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Succeeded to download document using WebClient");
			Log.WriteLine(LogLevel.Verbose, SAFE_LOG_NAME, "Succeeded to download document using WebClient");
		}

		/// <summary>
		/// Queues a document for download, first shortening its physicalPath if the full local path
		/// would be too long. A shortened path is written back to the node so the data file and the
		/// download agree.
		/// </summary>
		private void AddDocsToDownloadAndFixPhysicalPath(IXMLDOMNode file)
		{
			string name = file.attributes.getNamedItem("name").text;
			string href = file.attributes.getNamedItem("href").text;
			string physicalPath = file.attributes.getNamedItem("physicalPath").text;

			bool pathHastoBeFixed = false;

			string fileExt = "";

			int dotIndex = physicalPath.LastIndexOf('.');
			int slashIndex = physicalPath.LastIndexOfAny(StringSplits.Slashes);

			// The extension is kept only when the last dot comes after the last slash, so a dot in
			// a folder name isn't taken as one.
			if (dotIndex > 0 && dotIndex > slashIndex)
			{
				fileExt = physicalPath.Substring(dotIndex);
			}
			// The path must contain a slash, or Substring gets a negative length and throws.
			var physPathWithoutFile = physicalPath.Substring(0, slashIndex);

			//While path is too long change the file name to be shorter
			while (physicalPath.Length + _destFolder.Length > 248)
			{
                //Generate a unique GUID file name
			    physicalPath = physPathWithoutFile.Substring(0, physPathWithoutFile.LastIndexOfAny(StringSplits.Slashes)) + "/" + Guid.NewGuid() + fileExt;
				// Each pass moves the file one folder up and renames it to a GUID. Example:
				// "./FileStore/A/B/long.doc" first becomes "./FileStore/A/<guid>.doc", and if
				// still too long then "./FileStore/<guid>.doc".
				physPathWithoutFile = physicalPath.Substring(0, physicalPath.LastIndexOfAny(StringSplits.Slashes));
				pathHastoBeFixed = true;
			}
			if (pathHastoBeFixed)
			{
				file.attributes.getNamedItem("physicalPath").text = physicalPath;
			}
			// The queue holds the final local path, which may differ from the href's name.
			_documentsToDownload.Add(new DocumentInfo(name, href, physicalPath));
		}

		/// <summary>
		/// Downloads every queued document in passes. Each failure tries the other method, then the
		/// other method with a decoded URL, and remaining failures become the next pass's queue.
		/// Progress runs from 0.5 to 1.0.
		/// </summary>
		private void ExportDocumentsToLocalPath()
		{
			Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Exporting Documents to local filesystem");
			Log.WriteLine(LogLevel.Verbose, SAFE_LOG_NAME, "Exporting Documents to local filesystem");
			int finishedDocs = 0;
			// Fixed at the first pass's size, so progress keeps its scale across retry passes.
			int documentsCount = _documentsToDownload.Count;

			bool hasFails = true;
			var useWebClient = false;
			var tryNo = 1;
			// A stop signal ends both the loop and the current pass.
			while (hasFails && !_psi.StopSignaled)
			{
				List<DocumentInfo> failedDocs = new List<DocumentInfo>();
				var nr = 0;
				foreach (DocumentInfo doc in _documentsToDownload)
				{
					if (_psi.StopSignaled) return;
					nr++;
					var source = doc.SourceUrl;
					var destination = doc.PhysicalPath;
					try
					{
						string progress = string.Format("Exporting Document from {0} to {1}", UrlDecode(source), UrlDecode(destination));
						// Example: 200 documents with 50 finished gives 0.5 + 50 * 0.5 / 200 =
						// 0.625.
						UpdateStaus(progress, 0.5 + finishedDocs * 0.5 / documentsCount);
						if (useWebClient)
						{
							Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Downloading Document '{0}' - nr:{1} using WebClient", source, nr);
							Log.WriteLine(LogLevel.Verbose, SAFE_LOG_NAME, "Downloading Document nr:{0} using WebClient", nr);
							ExportDocumentWebClient(source, destination);
						}
						else
						{
							Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Downloading Document '{0}' - nr:{1} using XmlHttp", source, nr);
							Log.WriteLine(LogLevel.Verbose, SAFE_LOG_NAME, "Downloading Document nr:{0} using XmlHttp", nr);
							ExportDocumentXmlHttp(source, destination);
						}
						finishedDocs++;
					}
					catch (Exception e)
					{
						Log.WriteLine(LOG_NAME, "FAILED to download document '{0}' - nr:{1}", source, nr);
						Log.WriteLine(SAFE_LOG_NAME, "FAILED to download document nr:{0}", nr);
						try
						{
							// The fallback uses whichever method was not just tried.
							if (!useWebClient)
							{
								Log.WriteLine(LOG_NAME, "Retrying download using WebClient");
								Log.WriteLine(SAFE_LOG_NAME, "Retrying download using WebClient");
								ExportDocumentWebClient(source, destination);
							}
							else
							{
								Log.WriteLine(LOG_NAME, "Retrying download using XmlHttp");
								Log.WriteLine(SAFE_LOG_NAME, "Retrying download using XmlHttp");
								ExportDocumentXmlHttp(source, destination);
							}
							useWebClient = !useWebClient; // Not to ask it all times, retry each download
						}
						catch
						{
							// Only hrefs that change when decoded get the decoded retry; others go
							// straight to the failed list.
							if (UrlDecode(source) != source)
							{
								try
								{
									Log.WriteLine(LOG_NAME, "Retrying with UrlDecode");
									Log.WriteLine(SAFE_LOG_NAME, "Retrying with UrlDecode");
									if (!useWebClient)
									{
										ExportDocumentWebClient(UrlDecode(source), destination);
									}
									else
									{
										ExportDocumentXmlHttp(UrlDecode(source), destination);
									}
								}
								catch (Exception ex)
								{
									UpdateStaus(ExecutionReportEntryType.Error, "Failed to export file: " + UrlDecode(source));
									Log.WriteLine(LOG_NAME, "FAILED on {0} try to save file nr:{1} from '{2}' to '{3}'.", Utils.GetNumericOrderText(tryNo), nr, UrlDecode(source), UrlDecode(destination), ex);
									Log.WriteLine(SAFE_LOG_NAME, "FAILED on {0} try to save file nr:{1}", Utils.GetNumericOrderText(tryNo), nr, ex);
									failedDocs.Add(doc);
								}
								continue;
							}
							UpdateStaus(ExecutionReportEntryType.Error, "Failed to export file: " + UrlDecode(source));
							Log.WriteLine(LOG_NAME, "FAILED on {0} try to save file nr:{1} from '{2}' to '{3}'.", Utils.GetNumericOrderText(tryNo), nr,UrlDecode(source), UrlDecode(destination), e);
							Log.WriteLine(SAFE_LOG_NAME, "FAILED on {0} try to save file nr:{1}", Utils.GetNumericOrderText(tryNo), nr, e);
							failedDocs.Add(doc);
						}
					}
				}

				// Another pass runs over just the failed documents whenever at least one, but not
				// every, document in this pass failed. Example: 50 documents with 3 failures give
				// a second pass of 3; if all 3 fail again, the loop ends.
				if (tryNo == 1 && failedDocs.Count > 0 && failedDocs.Count <= _documentsToDownload.Count / 10 || tryNo > 0 && failedDocs.Count > 0 && failedDocs.Count < _documentsToDownload.Count)
				{
					hasFails = true;
					// The queue shrinks to this pass's failures, so later passes only retry them.
					_documentsToDownload = failedDocs;
				}
				else
				{
					hasFails = false;
				}

				tryNo++;
			}
			if (!_psi.StopSignaled)
			{
				Log.WriteLine(LogLevel.Verbose, LOG_NAME, "Finished Exporting Documents to local filesystem");
				Log.WriteLine(LogLevel.Verbose, SAFE_LOG_NAME, "Finished Exporting Documents to local filesystem");
			}
		}

		#endregion

		#region Utils
		/// <summary>
		/// Reads the content-class definitions and appends SPSProfileProperty.xsl's output to the
		/// property definitions; does nothing if the search fails.
		/// </summary>
		public void InsertProfilePropertyToProperties()
		{
			//Gets a list of Profiles (Data Classes)
			string sql = string.Format("SELECT \"DAV:uid\", \"DAV:contentclass\", \"DAV:displayname\", \"urn:schemas-microsoft-com:publishing:propertyorder\", " +
									   "cast(\"DAV:getlastmodified\" as 'dateTime.tz'), cast(\"DAV:creationdate\" as 'dateTime.tz'), " +
							  "\"urn:schemas-microsoft-com:office:office#Title\", \"urn:schemas-microsoft-com:office:office#Description\", " +
							  "\"urn:schemas-microsoft-com:xml-data#name\", \"urn:schemas-microsoft-com:xml-data#extends\" FROM " +
							  "SCOPE('SHALLOW TRAVERSAL OF \"{0}/system/schema\"') WHERE \"DAV:contentclass\" = 'urn:content-classes:contentclassdef' ",
			        _workspaceHref);

			DOMDocument60Class profiles = SearchSPS(sql);

			if (profiles == null)
				return;

			// The output root is appended whole, as one child of the properties element.
			DOMDocument60Class profilesOutXml = Transform2(profiles, @"SPSProfileProperty.xsl");
			_propertiesXML.documentElement.appendChild(profilesOutXml.documentElement.cloneNode(true));
		}
		/// <summary>
		/// Appends a property definition to _propertiesXML with no duplicate check, so each id
		/// should be added once.
		/// </summary>
		public void InsertAdditionalProsToProperties(string id, string title, string type)
		{
			IXMLDOMElement newProp = _propertiesXML.createElement("property");
			newProp.setAttribute("id", id);
			newProp.setAttribute("title", title);
			newProp.setAttribute("type", type);
			_propertiesXML.documentElement.appendChild(newProp);
		}
		/// <summary>
		/// Adds a property reference to one named set, only if that set exists and doesn't already
		/// list the id.
		/// </summary>
		public void InsertAdditionalPropsToPropertySets(string id, string propertySetName)
		{
			IXMLDOMElement newProp = _contentClassesXML.createElement("property");
			newProp.setAttribute("id", id);
			// The set name goes into the XPath literal, so it must match exactly.
			IXMLDOMNode setNode = _contentClassesXML.selectSingleNode(@"//propertySets/propertySet[@name ='" + propertySetName + @"']");
			if (setNode != null && setNode.selectSingleNode(String.Format(@"property[@id='{0}']", id)) == null)
				setNode.appendChild(newProp.cloneNode(true));
		}
		/// <summary>
		/// Adds the reference to each property set directly under a root element named
		/// propertySets, skipping sets that already list the id.
		/// </summary>
		public void InsertAdditionalProsToPropertySets(string id)
		{
			IXMLDOMElement newProp = _contentClassesXML.createElement("property");
			newProp.setAttribute("id", id);
			// The element is cloned per set because a node can have only one parent.
			foreach (IXMLDOMElement setNode in _contentClassesXML.selectNodes(@"propertySets/propertySet"))
			{
				if (setNode.selectSingleNode(String.Format(@"property[@id='{0}']", id)) == null)
					setNode.appendChild(newProp.cloneNode(true));
			}
		}

		/// <summary>
		/// Makes sure the stop message is logged and reported only once per run, though Export
		/// checks at several points.
		/// </summary>
		private bool _loggedOperationStopped;
		private void LogOperationStopped()
		{
			if (_loggedOperationStopped) return;
			Log.WriteLine(LogLevel.Info, LOG_NAME, "ExploreSPS: Operation stopped");
			UpdateStaus(ExecutionReportEntryType.Failed, "Operation stopped");
			_loggedOperationStopped = true;
		}
		/// <summary>
		/// Writes three sections: one permission per role with its mask, one user entity per
		/// collected user id, and one role per role name referring to the permissions it includes.
		/// A stop signal returns early, leaving later sections out.
		/// </summary>
		private void InsertSecurityElements(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("permissions");
			// Hashtable keys come in no set order, so the order of permission elements isn't
			// fixed.
			foreach (string role in Role2PermissionMask.Keys)
			{
				if (_psi.StopSignaled) return;
				xmlWriter.WriteStartElement("permission");
				xmlWriter.WriteAttributeString("id", role);
				xmlWriter.WriteAttributeString("name", role);
				xmlWriter.WriteAttributeString("description", role);
				xmlWriter.WriteAttributeString("mask", ((uint)Role2PermissionMask[role]).ToString());
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("entities");
			// Only the id is known, so it fills the login and full-name fields too, and the e-mail
			// is left empty.
			foreach (string user in _globalUserCollection)
			{
				if (_psi.StopSignaled) return;
				xmlWriter.WriteStartElement("user");
				xmlWriter.WriteAttributeString("id", user);
				xmlWriter.WriteAttributeString("loginName", user);
				xmlWriter.WriteAttributeString("fullName", user);
				xmlWriter.WriteAttributeString("eMail", "");
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("roles");
			foreach (string role in Role2PermissionMask.Keys)
			{
				if (_psi.StopSignaled) return;
				xmlWriter.WriteStartElement("role");
				xmlWriter.WriteAttributeString("id", role);
				xmlWriter.WriteAttributeString("name", role);
				xmlWriter.WriteAttributeString("description", role);
				xmlWriter.WriteStartElement("permissions");
				// Roles build on each other: Readers get Readers; Authors add Authors; Approvers
				// add Approvers; Coordinators get all four.
				switch ((SPS01RoleMask)Role2PermissionMask[role])
				{
					case SPS01RoleMask.Readers:
						xmlWriter.WriteStartElement("permissionRef");
						xmlWriter.WriteAttributeString("id", "Readers");
						xmlWriter.WriteEndElement();
						break;
					case SPS01RoleMask.Authors:
						xmlWriter.WriteStartElement("permissionRef");
						xmlWriter.WriteAttributeString("id", "Readers");
						xmlWriter.WriteEndElement();
						xmlWriter.WriteStartElement("permissionRef");
						xmlWriter.WriteAttributeString("id", "Authors");
						xmlWriter.WriteEndElement();
						break;
					case SPS01RoleMask.Approvers:
						xmlWriter.WriteStartElement("permissionRef");
						xmlWriter.WriteAttributeString("id", "Readers");
						xmlWriter.WriteEndElement();
						xmlWriter.WriteStartElement("permissionRef");
						xmlWriter.WriteAttributeString("id", "Authors");
						xmlWriter.WriteEndElement();
						xmlWriter.WriteStartElement("permissionRef");
						xmlWriter.WriteAttributeString("id", "Approvers");
						xmlWriter.WriteEndElement();
						break;
					case SPS01RoleMask.Coordinators:
						xmlWriter.WriteStartElement("permissionRef");
						xmlWriter.WriteAttributeString("id", "Coordinators");
						xmlWriter.WriteEndElement();
						xmlWriter.WriteStartElement("permissionRef");
						xmlWriter.WriteAttributeString("id", "Readers");
						xmlWriter.WriteEndElement();
						xmlWriter.WriteStartElement("permissionRef");
						xmlWriter.WriteAttributeString("id", "Authors");
						xmlWriter.WriteEndElement();
						xmlWriter.WriteStartElement("permissionRef");
						xmlWriter.WriteAttributeString("id", "Approvers");
						xmlWriter.WriteEndElement();
						break;
					default:
						break;
				}
				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndElement();
			}
			// An extra role with only the Approvers permission, written after the table roles.
			xmlWriter.WriteStartElement("role");
			xmlWriter.WriteAttributeString("id", "onlyAproovers");
			xmlWriter.WriteAttributeString("name", "Approvers Only");
			xmlWriter.WriteAttributeString("description", "Approvers Only");
			xmlWriter.WriteStartElement("permissions");
			xmlWriter.WriteStartElement("permissionRef");
			xmlWriter.WriteAttributeString("id", "Approvers");
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
		}

		#endregion

		#region Public Methods
		/// <summary>
		/// Written relative to the current directory, i.e. inside the destination folder.
		/// </summary>
		public const string EXPORT_DATA_FILE = "exportData.tdx";
		/// <summary>
		/// Runs the whole export and returns true only when it reaches the end without a stop. The
		/// order matters: the current directory is moved first, properties are loaded before
		/// content classes and the property lists, and namespaces are complete before any PROPFIND.
		/// Later failures after exploration become report entries while the remaining steps still
		/// run.
		/// </summary>
		public bool Export(bool evalVer)
		{
			_evalVer = evalVer;

			// The destination becomes the current directory, so every relative path below lands
			// inside it; it is restored only at the end of a run that wasn't stopped.
			if (!Directory.Exists(_destFolder)) Directory.CreateDirectory(_destFolder);
			_saveCurrDir = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory(_destFolder);

			// Both checks add their own report entries before false is returned.
			if (!CheckPKMCDOInstalled() || !CheckConnection()) return false;

			// Base prefixes for known namespaces; ReplaceNamespace matches keys not ending in ':'
			// or '/' with '#' added.
			_namespaces = new Hashtable();
			_namespaces.Add("DAV:", "a");
			_namespaces.Add("urn:uuid:c2f41010-65b3-11d1-a29f-00aa00c14882/", "b");
			_namespaces.Add("xml:", "c");
			_namespaces.Add("urn:schemas.microsoft.com:fulltextqueryinfo:", "d");
			_namespaces.Add("urn:schemas-microsoft-com:publishing:", "e");
			_namespaces.Add("urn:schemas-microsoft-com:office:office", "f");
			_namespaces.Add("urn:schemas-microsoft-com:workspace", "h");

			UpdateStaus(string.Format("Checking workspace '{0}'", _workspaceHref));
			// Only an empty result counts as failure; the folder name returned is not used
			// further.
			if (CheckWorkspace(_workspaceHref) == "")
			{
				if (_psi.StopSignaled) LogOperationStopped();
				else UpdateStaus(ExecutionReportEntryType.Failed, "Check Workspace FAILED. The path specified is not a workspace or it's not accessible");
				return false;
			}

			UpdateStaus(string.Format("Exporting workspace properties from {0}", _workspaceHref));
			// Must come before the content classes and property lists, which all read
			// _propertiesXML.
			_propertiesXML = GetSPSWrokspaceProperties();
			if (_propertiesXML == null)
			{
				UpdateStaus(ExecutionReportEntryType.Failed, "Failed to read workspace properties");
				return false;
			}
			// Extra definitions so documents and folders carry these values in the data file even
			// though the schema search doesn't list them.
			InsertAdditionalProsToProperties("DAV:creationdate", "Created", "DateTime");
			InsertAdditionalProsToProperties("DAV:getlastmodified", "LastModified", "DateTime");
			InsertAdditionalProsToProperties("urn:schemas-microsoft-com:publishing:documentstate", "Status", "Text");
			InsertAdditionalProsToProperties("urn:schemas-microsoft-com:publishing:Comment", "Version Comment", "Text");
			InsertAdditionalProsToProperties("urn:schemas-microsoft-com:publishing:Domain", "Domain", "Text");
			InsertAdditionalProsToProperties("urn:schemas-microsoft-com:publishing:User", "User", "User");
			InsertAdditionalProsToProperties("urn:schemas-microsoft-com:publishing:owner", "Owner", "User");
			InsertAdditionalProsToProperties("urn:schemas-microsoft-com:publishing:CreatedTimeStamp", "Modified", "DateTime");
		    InsertAdditionalProsToProperties("DisplayName", "DisplayName", "Text");
			InsertAdditionalProsToProperties("IsHidden", "IsHidden", "Boolean");
			InsertAdditionalProsToProperties("IsReadOnly", "IsReadOnly", "Boolean");
			InsertAdditionalProsToProperties("ParentName", "ParentName", "Text");

			// Appends the profile subtree before content classes are read, so their stylesheet
			// sees it in the attached copy.
			InsertProfilePropertyToProperties();
			InsertAdditionalProsToProperties("PublishingModel", "PublishingModel", "Text");
			UpdateStaus(string.Format("Exporting document profiles from {0}", _workspaceHref), 0.01);
			// Reads content classes, which attach a clone of the properties built so far.
			_contentClassesXML = GetSPSContentClasses();
			if (_contentClassesXML == null)
			{
				UpdateStaus(ExecutionReportEntryType.Failed, "Failed to read content classes");
				return false;
			}

			// Added to every property set, so each profile exposes these system values.
			InsertAdditionalProsToPropertySets("DAV:creationdate");
			InsertAdditionalProsToPropertySets("DAV:getlastmodified");
			InsertAdditionalProsToPropertySets("urn:schemas-microsoft-com:publishing:documentstate");
			InsertAdditionalProsToPropertySets("urn:schemas-microsoft-com:publishing:Comment");
			InsertAdditionalProsToPropertySets("urn:schemas-microsoft-com:publishing:CreatedTimeStamp");
			InsertAdditionalProsToPropertySets("urn:schemas-microsoft-com:publishing:owner");
			// Folder-only properties go into the SPS1Folder set created by GetSPSContentClasses.
			InsertAdditionalPropsToPropertySets("DisplayName", "SPS1Folder");
			InsertAdditionalPropsToPropertySets("IsHidden", "SPS1Folder");
			InsertAdditionalPropsToPropertySets("IsReadOnly", "SPS1Folder");
			InsertAdditionalPropsToPropertySets("ParentName", "SPS1Folder");
			InsertAdditionalPropsToPropertySets("PublishingModel", "SPS1Folder");

			// Built from the top-level property definitions, so the names added above are
			// included.
			_propertiesCollection = GetPropertiesCollection();
			// Columns asked for in version BPROPFINDs on top of the defined properties, matching
			// the fixed columns of the document search.
			_propertiesCollection.Add("DAV:displayname");
			_propertiesCollection.Add("urn:schemas-microsoft-com:publishing:documentstate");
			_propertiesCollection.Add("urn:schemas-microsoft-com:publishing:BaseDoc");
		    _propertiesCollection.Add("urn:schemas-microsoft-com:publishing:FriendlyVersionID");
			_propertiesCollection.Add("urn:schemas-microsoft-com:publishing:WorkingCopy");
			// Built after all additions, so the document SEARCH asks for the extra properties too.
			_propertyList = GetPropsStr(_propertiesXML);

			try
			{
				// Each property namespace without a prefix gets the next one, "ns1", "ns2" and so
				// on. Example: the first unknown namespace becomes ns1, and every later property
				// in it reuses ns1.
				int lastNameSpaceNr = 1;
			    foreach (var namespaceUrn in _propertiesCollection)
			    {
			        // The table holds namespaces in the form this method returns, e.g. "DAV:" for
			        // "DAV:href".
			        var nsShortName = GetNamespaceFormFullPropName(namespaceUrn);
                    if (!_namespaces.ContainsKey(nsShortName))
					{
                        _namespaces.Add(nsShortName, "ns" + lastNameSpaceNr);
						lastNameSpaceNr++;
					}
			    }
			}
			catch (Exception e)
			{
				Log.WriteLine(LOG_NAME, "Failure in building namespaces", e);
			}

			// Runs only after the namespace table is complete, because version BPROPFINDs prefix
			// property names from it.
			if (!ExploreSPS())
			{
				UpdateStaus(ExecutionReportEntryType.Failed, "Failed exploring SharePoint structure");
				return false;
			}
			// A stop during exploration is logged, but the data file is still written from what
			// was gathered.
			if (_psi.StopSignaled) LogOperationStopped();
			// Added after exploration because these properties belong to entries built then, such
			// as the userLogonName written by GetDocListAndInsert.
			InsertAdditionalProsToProperties("enhancedFolder", "Enhanced Folder", "Boolean");
			InsertAdditionalProsToProperties("userLogonName", "Modified By", "User");
			InsertAdditionalProsToPropertySets("userLogonName");
			InsertAdditionalProsToPropertySets("urn:schemas-microsoft-com:publishing:Categories");
			// The file's sections come in this order: properties, content classes, folders,
			// documents and security.
			string exportDataTdx = Path.GetFullPath(EXPORT_DATA_FILE);
			Log.WriteLine(LogLevel.Debug, LOG_NAME, "Building the export data TDX: '{0}'", exportDataTdx);
			using (XmlTextWriter writer = new XmlTextWriter(exportDataTdx, Encoding.UTF8))
			{
				writer.Formatting = Formatting.Indented;
				writer.WriteStartDocument();
				writer.WriteStartElement("exportData");

				Log.WriteLine(LogLevel.Debug, LOG_NAME, "Adding Properties node");
				// Raw writes copy each root element's markup as-is into the data file.
				writer.WriteRaw(_propertiesXML.documentElement.xml);

				Log.WriteLine(LogLevel.Debug, LOG_NAME, "Adding Content Classes node");
				writer.WriteRaw(_contentClassesXML.documentElement.xml);

				Log.WriteLine(LogLevel.Debug, LOG_NAME, "Adding Folders node");
				writer.WriteRaw(_foldersXML.documentElement.xml);

				Log.WriteLine(LogLevel.Debug, LOG_NAME, "Adding Documents node");
				writer.WriteStartElement("documents");
				// Streams documents from the temporary file so the full list is never held in
				// memory.
				using (XmlTextReader reader = new XmlTextReader(_docsXMLTempFile))
				{
					reader.WhitespaceHandling = WhitespaceHandling.None;
					while (!reader.EOF)
					{
						// ReadOuterXml consumes the whole element and moves past it, so only Read
						// is needed otherwise; the temp file's own documents root is skipped in
						// favour of the one written above.
						if (reader.NodeType == XmlNodeType.Element && reader.Name == "document")
						{
							string outerxml = reader.ReadOuterXml();
							writer.WriteRaw(outerxml);
						}
						else
						{
							reader.Read();
						}
					}
				}
				writer.WriteEndElement();

				Log.WriteLine(LogLevel.Debug, LOG_NAME, "Adding Permissions node");
				InsertSecurityElements(writer);
				writer.WriteEndElement();
				writer.Flush();
			}

			// Folder creation is the midpoint; downloads fill progress from 0.5 to 1.0.
			UpdateStaus(string.Format("Creating folder structures in {0}", FILE_SYSTEM_ROOT), 0.5);
			try
			{
				// A failure here is reported but downloads still run; files for missing folders
				// then fail one by one.
				CreateFolderStruct();
			}
			catch (Exception e)
			{
				UpdateStaus(ExecutionReportEntryType.Error, string.Format("Failed Creating Folder Structure: {0}", e.Message));
			}

			// Stopping here leaves the temporary file and the changed current directory in place.
			if (_psi.StopSignaled) return false;

			try
			{
				ExportDocumentsToLocalPath();
			}
			catch (Exception e)
			{
				UpdateStaus(ExecutionReportEntryType.Error, string.Format("Failed exporting documents to local path: {0}", e.Message));
			}

			if (_psi.StopSignaled) return false;

			try
			{
				// Deleted only after downloads, though the data file no longer reads it.
				if (!string.IsNullOrEmpty(_docsXMLTempFile) && File.Exists(_docsXMLTempFile))
				{
					File.Delete(_docsXMLTempFile);
				}
			}
			catch (Exception)
			{
				UpdateStaus(ExecutionReportEntryType.Warning, string.Format("Failed to delete temporary file: {0}", _docsXMLTempFile));
			}

			// Restores the working directory saved at the start of the run.
			Directory.SetCurrentDirectory(_saveCurrDir);

			return true;
		}

		#region Member Functions

		/// <summary>
		/// Return the Indicator.
		/// </summary>
		/// <returns>The Indicator.</returns>
		public IProgressStatusIndicator GetProgressStatusIndicator()
		{
			// Callers get a read-only view, so they can watch progress without changing it.
			return ProgressStatusIndicator.ReadOnly(_psi);
		}

		/// <summary>
		/// Return the Execution Report.
		/// </summary>
		/// <returns>The Execution Report.</returns>
		public IExecutionReport ExecutionReport
		{
			get { return _report; }
		}

		// Writes a debug and report line.
		private void UpdateStaus(string status)
		{
			// double.MinValue means "no progress value": only the status text changes.
			UpdateStaus(status, double.MinValue);
		}
		private void UpdateStaus(string status, double progress)
		{
			UpdateStaus(ExecutionReportEntryType.Information, status, progress);
		}
		private void UpdateStaus(ExecutionReportEntryType type, string status)
		{
			UpdateStaus(type, status, double.MinValue);
		}
		private void UpdateStaus(ExecutionReportEntryType type, string status, double progress)
		{
			// Information entries are logged at Verbose, all other types at Info; every entry also
			// goes into the execution report.
			Log.WriteLine(type == ExecutionReportEntryType.Information ? LogLevel.Verbose : LogLevel.Info, LOG_NAME, status);
			_report.AddEntry(type, status);
			if (progress == double.MinValue)
			{
				_psi.Status = status;
				return;
			}
			_psi.Update(progress, status);
		}
		#endregion
		#endregion

		#region Constants
		/// <summary>
		/// Full log, which may include hrefs and SQL; the safe log below gets messages without
		/// them.
		/// </summary>
		private const string LOG_NAME = "SPS2001Export";
		private const string SAFE_LOG_NAME = "SPS2001Export-SafeLog";
		/// <summary>
		/// Counts folders in the current ExploreSPS run and is used only in log messages.
		/// </summary>
		private int _subFolderCount;

		#region PropFind Queries
		/// <summary>
		/// {0} is the decoded folder href; a shallow scope returns only its direct sub-folders.
		/// </summary>
		private const string SELECT_SUB_FOLDERS_SQL = @""
													 + @"SELECT ""DAV:contentclass"", ""DAV:displayname"", ""DAV:parentname"","
													 + @" ""DAV:creationdate"", ""DAV:getlastmodified"", ""urn:schemas-microsoft-com:publishing:owner"","
													 + @" ""urn:schemas-microsoft-com:publishing:user"", ""urn:schemas-microsoft-com:publishing:domain"","
													 + @" ""urn:schemas-microsoft-com:publishing:documentstate"", ""urn:schemas-microsoft-com:publishing:comment"","
													 + @" ""urn:schemas-microsoft-com:publishing:createdTimeStamp"", ""urn:schemas-microsoft-com:exch-data:expected-content-class"","
													 + @" ""urn:schemas-microsoft-com:publishing:categories"", ""urn:schemas-microsoft-com:exch-data:defaultContentClass"","
													 + @" ""urn:schemas-microsoft-com:publishing:AreRolesInherited"""
													 + @" FROM SCOPE('shallow traversal  of ""{0}""') WHERE ""DAV:isfolder"" = true";
		/// <summary>
		/// {0} takes the comma-led property list from GetPropsStr and {1} the decoded folder href;
		/// only items that aren't folders are returned.
		/// </summary>
		private const string SELECT_DOCUMENTS_SQL =
			@"SELECT ""DAV:displayname"", ""urn:schemas-microsoft-com:publishing:documentstate"", "
			+ @"""urn:schemas-microsoft-com:publishing:BaseDoc"", ""urn:schemas-microsoft-com:publishing:WorkingCopy"", "
			+ @"""urn:schemas-microsoft-com:publishing:Comment"", ""urn:schemas-microsoft-com:publishing:FriendlyVersionID""{0} "
			+ @"FROM SCOPE('SHALLOW TRAVERSAL OF ""{1}""')"
			+ @"WHERE ""DAV:isfolder"" = false";
		/// <summary>
		/// Body sent unchanged by GetDocumentVersions with an INVOKE request; the reply's response
		/// hrefs are read as version hrefs.
		/// </summary>
		private const string GET_DOC_VERSIONS_REQUEST = @"<request><selector>showversionhistory</selector><parameters><param dt=""str""></param><param dt=""int"">1</param><param dt=""array""><param dt=""str"">ALL</param></param></parameters></request>";
		#endregion

		#region Annotations

		/// <summary>
		/// Shown by CheckPKMCDOInstalled, together with the next two constants, when PKMCDO objects
		/// can't be created.
		/// </summary>
		public const string PKMCDO_FAILED = "Failed to initialize SPS2001 exporter. Please make sure that ‘Microsoft Office SharePoint Portal Server 2003 Client Components for Backward-Compatible Document Libraries’ is installed. ";
		public const string PKMCDO_REFERENCE = "These client components can be found on the SPS2003 Installation CD or at the following web site: ";
		public const string PKMCDO_LINK = "http://www.microsoft.com/downloads/details.aspx?FamilyID=DF39E250-F7AE-445A-AC9D-A80C9035ED6B&displaylang=en";
		#endregion
		#endregion
	}
}
