/*
 * Captures SharePoint web parts into TzSPWebPart objects, recreates them on a target page, and
 * rewrites the links and list view fields they carry. A part is captured by exporting it to XML
 * and copying its readable public properties (CreateFromWebPart, ImportWebPartFromFile). A part is
 * recreated by resolving a type and assembly name and invoking a factory method found by
 * reflection, falling back to importing a matching web part gallery file. Zone names are matched
 * against the page's zones, item ids and links go through the link resolver service, and view
 * fields are remapped with a serialized property mapping. Shared state is a lazily cached
 * reflected type plus a compiled regex and a name table.
 */
using System;
using System.Xml;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.DirectoryServices;
using System.Web.UI.WebControls.WebParts;
using System.Text.RegularExpressions;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Publishing;

using HtmlAgilityPack;

using Talnelio.Common;
using Talnelio.Common.SPS2007LinkResolverService;
using Talnelio.Common.SPS2007Handler.WebParts;
using Talnelio.Common.LinkResolver;

using CalneNia;
using Microsoft.Office.DocumentManagement.DocumentSets;
using System.Reflection;
using System.ServiceModel;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2003Handler;
using Microsoft.SharePoint.Administration;
using System.Security;
using System.Security.Permissions;

internal class WebPartUtilities
{
	/// <summary>
	/// Filled by CreateInstanceViaFactory on first successful lookup; while the lookup keeps
	/// failing it stays null and is searched again on every call.
	/// </summary>
	static private System.Type _resolvingContextType = null;
	private const string VtiHistoryPattern = @"/_vti_history/\d+";
	/// <summary>
	/// Built once, case-insensitive and compiled, from a resolved pattern; only IsVtiHistoryPath
	/// reads it.
	/// </summary>
	readonly static private Regex _vtiHistoryRegex = new Regex(StringResolver.GetString(79688), RegexOptions.IgnoreCase | RegexOptions.Compiled);
	/// <summary>
	/// Name table scanned by IsExcludedName; it holds a single entry.
	/// </summary>
	readonly static private string[] _excludedWebPartNames = new string[] { StringResolver.GetString(79782) };

	/// <summary>
	/// Tries four passes in order and returns the first page zone hit: exact case-insensitive match
	/// on ZoneId, a zone whose lowercased name contains ZoneId, exact match on SourceZoneId, then
	/// containment of SourceZoneId. Example: ZoneId "Left" with zones {"LeftColumn","Right"} fails
	/// pass one and returns "LeftColumn" in pass two. success is false only when every pass misses,
	/// and ZoneId is returned unchanged.
	/// </summary>
	internal static string ResolveZoneName(PageContext p, TzSPWebPart w, out bool success)
	{
		success = true;

		// A page with no zones counts as success and keeps the part's own zone id.
		if (0 == p.Zones.Count) return w.ZoneId;

		string zoneId = w.ZoneId;
		string sourceZoneId = w.SourceZoneId;

		foreach (string s in p.Zones)
		{
			if (0 != String.Compare(s, zoneId, true))
				continue;
			return s;
		}

		LogHelper.WriteInfoLog(string.Format(StringResolver.GetString(77452), zoneId));

		LogHelper.WriteInfoLog(StringResolver.GetString(77507));
		// Containment runs one way only: the page zone must contain the wanted id, not the
		// reverse.
		string z = zoneId.ToLower();

		foreach (string s in p.Zones)
		{
			if (!s.ToLower().Contains(z))
				continue;
			return s;
		}

		foreach (string s in p.Zones)
		{
			if (0 != String.Compare(s, sourceZoneId, true))
				continue;
			return s;
		}

		string target = sourceZoneId.ToLower();

		foreach (string s in p.Zones)
		{
			if (!s.ToLower().Contains(target))
				continue;
			return s;
		}

		LogHelper.WriteInfoLog(StringResolver.GetString(77612));

		success = false;
		return zoneId;
	}

	/// <summary>
	/// Loads the exported XML, builds the part from its document element, the runtime type full
	/// name and the assembly full name, then stamps id and zone data. A LoadXml failure propagates
	/// to the caller; per-property failures are only logged.
	/// </summary>
	internal static TzSPWebPart CreateFromWebPart(System.Web.UI.WebControls.WebParts.WebPart part, string zoneId, string xmlPart)
	{
		XmlDocument x = new XmlDocument();

		try
		{
			x.LoadXml(xmlPart);

			string tt = part.GetType().FullName;
			string vt = part.GetType().Assembly.FullName;

			XmlNode datx = x.SelectSingleNode(StringResolver.GetString(77652));

			string Aj = part.GetType().Namespace;

			if (null != datx)
			{
				XmlAttribute datxa = datx.Attributes[StringResolver.GetString(3548)];
				if (null != datxa)
				{
					string v = datxa.Value;
					// A value with no comma gets a resolved separator plus the part's namespace
					// appended; a value that already has a comma is left as it is.
					if (1 == v.Split(StringSplits.Comma).Length)
						datx.Attributes[StringResolver.GetString(3548)].Value = v + StringResolver.GetString(14845) + Aj;
				}
			}

			TzSPWebPart result = TzSPWebPart.CreateWebPart(x.DocumentElement, tt, vt);

			result.UniqueId = part.UniqueID;
			result.ZoneId = zoneId;
			result.ZoneIndex = part.ZoneIndex.ToString();

			PropertyInfo[] pia = part.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);

			if (0 != pia.Length)
			{
				foreach (PropertyInfo pi in pia)
				{
					try
					{
						// Values already present in the exported XML take precedence over
						// reflected ones.
						if (result.Fields.Contains(pi.Name)) continue;
						// Properties are also skipped when their getter returns null or throws,
						// the latter being logged.
						if (IsExcludedProperty(pi)) continue;
						object o = pi.GetValue(part, null);
						if (null == o) continue;
						result.SetPropertyValue(pi.Name, o.ToString());
					}
					catch (Exception ex)
					{
						LogHelper.WriteInfoLog(StringResolver.GetString(77738), pi.Name, ex);
					}
				}
			}

			return result;
		}
		finally
		{
			x = null;
		}
	}

	/// <summary>
	/// Four property names are excluded by exact, case-sensitive match. Otherwise a property is
	/// excluded only when its WebPartStorage attribute says Storage.None; a missing attribute or a
	/// failed attribute lookup keeps it.
	/// </summary>
	internal static bool IsExcludedProperty(PropertyInfo pi)
	{
		if (pi.Name == StringResolver.GetString(77723))
			return true;
		if (pi.Name == StringResolver.GetString(77794))
			return true;
		if (pi.Name == StringResolver.GetString(77801))
			return true;
		if (pi.Name == StringResolver.GetString(77782))
			return true;

		try
		{
			WebPartStorageAttribute storage = Attribute.GetCustomAttribute(pi, typeof(WebPartStorageAttribute)) as WebPartStorageAttribute;
			if (null == storage)
				return false;
			return storage.Storage == Microsoft.SharePoint.WebPartPages.Storage.None;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Returns the view XML with each field either renamed to its mapped target or dropped. A field
	/// is renamed only when the mapping entry's two attributes differ and the list has the target
	/// field. The XPath lookup is built by wrapping the field name in two resolved strings.
	/// </summary>
	internal static string RemapViewFieldsXml(string viewXml, string generatorXml, SPList list)
	{
		XmlDocument view = new XmlDocument();
		view.LoadXml(viewXml);

		XmlNodeList fields = view.DocumentElement.SelectNodes(StringResolver.GetString(77778));

		SPS2003BaseListSourceXmlGenerator generator = Utils.DeserializeFromXml(generatorXml, typeof(SPS2003BaseListSourceXmlGenerator)) as SPS2003BaseListSourceXmlGenerator;

		XmlDocument mapping = new XmlDocument();
		mapping.LoadXml(generator.RelatedPropertyMapping);

		// Removing a node during this loop relies on the selected nodes having been copied into a
		// list that is separate from the document.
		foreach (XmlNode field in fields.Cast<XmlNode>().ToList())
		{
			XmlNode fm = mapping.SelectSingleNode(StringResolver.GetString(76844) + field.Attributes[StringResolver.GetString(12805)].Value + StringResolver.GetString(2895));
			if (null != fm)
			{
				if (fm.Attributes[StringResolver.GetString(2933)].Value != fm.Attributes[StringResolver.GetString(2924)].Value)
				{
					if (list.Fields.ContainsField(fm.Attributes[StringResolver.GetString(2924)].Value))
						field.Attributes[StringResolver.GetString(12805)].Value = fm.Attributes[StringResolver.GetString(2924)].Value;
				}
			}

			// Checked after any rename, so a renamed field survives only if the list has the new
			// name, and an unmapped field survives only if the list has its own name.
			if (!list.Fields.ContainsField(field.Attributes[StringResolver.GetString(12805)].Value))
				field.ParentNode.RemoveChild(field);
		}

		return view.OuterXml;
	}

	/// <summary>
	/// Rewrites the stored SPView instead of returning XML. All view fields are cleared first so
	/// re-added fields follow the XML order; nothing is saved until Update.
	/// </summary>
	internal static void UpdateViewFields(string viewXml, string generatorXml, SPList list, string viewId)
	{
		XmlDocument viewDoc = new XmlDocument();
		viewDoc.LoadXml(viewXml);

		XmlNodeList fields = viewDoc.DocumentElement.SelectNodes(StringResolver.GetString(77778));

		SPS2003BaseListSourceXmlGenerator generator = Utils.DeserializeFromXml(generatorXml, typeof(SPS2003BaseListSourceXmlGenerator)) as SPS2003BaseListSourceXmlGenerator;

		XmlDocument mapping = new XmlDocument();
		mapping.LoadXml(generator.RelatedPropertyMapping);

		// An invalid viewId makes the Guid constructor throw before any field is cleared.
		SPView view = list.Views[new Guid(viewId)];
		view.ViewFields.DeleteAll();

		foreach (XmlNode field in fields)
		{
			XmlNode fm = mapping.SelectSingleNode(StringResolver.GetString(76844) + field.Attributes[StringResolver.GetString(12805)].Value + StringResolver.GetString(2895));
			// Unlike RemapViewFieldsXml, a mapped field whose target is missing from the list is
			// dropped; there is no fallback to the original name.
			if (null != fm && fm.Attributes[StringResolver.GetString(2933)].Value != fm.Attributes[StringResolver.GetString(2924)].Value)
			{
				if (list.Fields.ContainsField(fm.Attributes[StringResolver.GetString(2924)].Value))
					view.ViewFields.Add(fm.Attributes[StringResolver.GetString(2924)].Value);
				continue;
			}

			if (list.Fields.ContainsField(field.Attributes[StringResolver.GetString(12805)].Value))
				view.ViewFields.Add(field.Attributes[StringResolver.GetString(12805)].Value);
		}

		view.Update();
	}

	/// <summary>
	/// Both branches make the same service call; a GUID id returns the first registered URL as
	/// stored, any other id returns it URL-decoded. On an error or an empty result targetUrl keeps
	/// the input and false is returned.
	/// </summary>
	public static bool TryResolveItemUrl(string sourceItemId, string ecmType, out string targetUrl)
	{
		targetUrl = sourceItemId;

		if (Utils.IsGuid(sourceItemId))
		{
			string[] urls;
			try
			{
				urls = GetRegisteredUrls(sourceItemId, ecmType);
			}
			catch (Exception ex)
			{
				Log.WriteLine(LogLevel.Error, StringResolver.GetString(76813), StringResolver.GetString(76830), sourceItemId, ex);
				return false;
			}

			if (null == urls || 0 == urls.Length)
				return false;

			targetUrl = urls[0];
			return true;
		}

		string[] registered;
		try
		{
			registered = GetRegisteredUrls(sourceItemId, ecmType);
			if (null == registered || 0 == registered.Length)
				return false;
		}
		catch (Exception ex)
		{
			Log.WriteLine(LogLevel.Error, StringResolver.GetString(76813), StringResolver.GetString(76977), sourceItemId, ex);
			return false;
		}

		targetUrl = Utils.UrlDecode(registered[0]);
		return true;
	}

	/// <summary>
	/// Returns the first registered URL decoded; only the logged message separates it from the page
	/// and link variants.
	/// </summary>
	public static bool TryResolveDecodedUrl(string sourceItemId, string ecmType, out string targetUrl)
	{
		targetUrl = sourceItemId;

		string[] urls;
		try
		{
			urls = GetRegisteredUrls(sourceItemId, ecmType);
			if (null == urls || 0 == urls.Length)
				return false;
		}
		catch (Exception ex)
		{
			Log.WriteLine(LogLevel.Error, StringResolver.GetString(76813), StringResolver.GetString(77010), sourceItemId, ex);
			return false;
		}

		targetUrl = Utils.UrlDecode(urls[0]);
		return true;
	}

	/// <summary>
	/// Behaves like TryResolveDecodedUrl apart from the logged message.
	/// </summary>
	public static bool TryResolveDecodedPageUrl(string sourceItemId, string ecmType, out string targetUrl)
	{
		targetUrl = sourceItemId;

		string[] urls;
		try
		{
			urls = GetRegisteredUrls(sourceItemId, ecmType);
			if (null == urls || 0 == urls.Length)
				return false;
		}
		catch (Exception ex)
		{
			Log.WriteLine(LogLevel.Error, StringResolver.GetString(76813), StringResolver.GetString(77182), sourceItemId, ex);
			return false;
		}

		targetUrl = Utils.UrlDecode(urls[0]);
		return true;
	}

	/// <summary>
	/// Returns the first registered URL undecoded; the input is kept on failure.
	/// </summary>
	public static bool TryResolveRawUrl(string sourceItemId, string ecmType, out string targetUrl)
	{
		targetUrl = sourceItemId;

		string[] urls;
		try
		{
			urls = GetRegisteredUrls(sourceItemId, ecmType);
		}
		catch (Exception ex)
		{
			Log.WriteLine(LogLevel.Error, StringResolver.GetString(76813), StringResolver.GetString(77208), sourceItemId, ex);
			return false;
		}

		if (null == urls || 0 == urls.Length)
			return false;

		targetUrl = urls[0];
		return true;
	}

	/// <summary>
	/// Behaves like TryResolveDecodedUrl apart from the logged message.
	/// </summary>
	public static bool TryResolveDecodedLinkUrl(string sourceItemId, string ecmType, out string targetUrl)
	{
		targetUrl = sourceItemId;

		string[] urls;
		try
		{
			urls = GetRegisteredUrls(sourceItemId, ecmType);
			if (null == urls || 0 == urls.Length)
				return false;
		}
		catch (Exception ex)
		{
			Log.WriteLine(LogLevel.Error, StringResolver.GetString(76813), StringResolver.GetString(78340), sourceItemId, ex);
			return false;
		}

		targetUrl = Utils.UrlDecode(urls[0]);
		return true;
	}

	/// <summary>
	/// Behaves like TryResolveRawUrl apart from the logged message.
	/// </summary>
	public static bool TryResolveRawLinkUrl(string sourceItemId, string ecmType, out string targetUrl)
	{
		targetUrl = sourceItemId;

		string[] urls;
		try
		{
			urls = GetRegisteredUrls(sourceItemId, ecmType);
		}
		catch (Exception ex)
		{
			Log.WriteLine(LogLevel.Error, StringResolver.GetString(76813), StringResolver.GetString(78507), sourceItemId, ex);
			return false;
		}

		if (null == urls || 0 == urls.Length)
			return false;

		targetUrl = urls[0];
		return true;
	}

	/// <summary>
	/// A single resolver service call; callers only use element zero of the result.
	/// </summary>
	private static string[] GetRegisteredUrls(string sourceItemId, string ecmType)
	{
		return LinkResolverServiceClient.GetRegisteredItem(new GetUrlRequest { SourceItemId = sourceItemId, EcmType = ecmType }, true);
	}

	/// <summary>
	/// guidZoneId and wpPath are matched against the two gallery file properties that
	/// FindGalleryFile compares. The file is imported through webpartLibraryFile's shared-scope
	/// manager, exported with ExportMode.All and turned into a TzSPWebPart. Any failure is logged
	/// and yields null.
	/// </summary>
	internal static TzSPWebPart ImportWebPartFromFile(SPWeb w, SPFile webpartLibraryFile, string guidZoneId, string wpPath)
	{
		try
		{
			SPFile sp = FindGalleryFile(w, guidZoneId, wpPath);

			if (null == sp)
				return null;


			using (Stream stm = sp.OpenBinaryStream())
			{
				using (XmlReader reader = XmlReader.Create(stm ))
				{
					using (var manager = webpartLibraryFile.GetLimitedWebPartManager(PersonalizationScope.Shared))
					{
						try
						{
							string s;
							System.Web.UI.WebControls.WebParts.WebPart wpx = manager.ImportWebPart(reader, out s);
							StringBuilder sb;
							// ExportMode.All is set before the export so the XML carries every
							// property.
							wpx.ExportMode = WebPartExportMode.All;

							sb = new StringBuilder();

							var currentExportMode = wpx.ExportMode;
							try
							{
								wpx.ExportMode = WebPartExportMode.All;

								using (var sw = new StringWriter(sb))
								using (var xtw = new XmlTextWriter(sw))
									manager.ExportWebPart(wpx, xtw);
							}
							finally
							{
								wpx.ExportMode = currentExportMode;
							}
							
							return CreateFromWebPart
							(
								wpx,
								manager.GetZoneID(wpx),
								sb.ToString()
							);
						}
						finally
						{
							// The manager's web is disposed here as well as the manager itself.
							manager.Web.Dispose();
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			LogHelper.WriteInfoLog(StringResolver.GetString(78548), guidZoneId, wpPath, ex);
			return null;
		}
	}

	/// <summary>
	/// Opens the web only to read its ServerRelativeUrl, and disposes it even when reading throws.
	/// </summary>
	internal static string GetWebServerRelativeUrl(string url)
	{
		SPWeb web = null;
		try
		{
			web = SharePointUtils.OpenWeb(url);
			return web.ServerRelativeUrl;
		}
		finally
		{
			if (null != web)
				SharePointUtils.DisposeWeb(web);
		}
	}

	/// <summary>
	/// sourceFieldName indexes web.Lists to get a list ID, whose generator's mapping is searched
	/// for opts. Returns false when the web lacks the property or anything throws. It returns true
	/// even when no mapping entry is found, and mappedFieldName then stays equal to opts.
	/// </summary>
	internal static bool TryFindMappedLinkTarget(string webUrl, string sourceFieldName, string opts, out string mappedFieldName)
	{
		mappedFieldName = opts;

		SPWeb web = null;

		try
		{
			web = SharePointUtils.OpenWeb(webUrl);

			if (!web.Properties.ContainsKey(StringResolver.GetString(13609)))
				return false;

			var svgen = WCFUtils.Deserialize<SourceXmlGeneratorCollection>(web.Properties[StringResolver.GetString(13609)]);

			Guid originalListId = web.Lists[sourceFieldName].ID;

			foreach (var kvp in svgen)
			{
				if (! (kvp.Value is SPS2003BaseListSourceXmlGenerator)) continue;

				if (kvp.Key != originalListId) continue;

				XmlDocument mapping = new XmlDocument();
				mapping.LoadXml(kvp.Value.RelatedPropertyMapping);

				XmlNode fm = mapping.SelectSingleNode(StringResolver.GetString(76844) + opts + StringResolver.GetString(2895));
				if (null == fm)
					continue;
				// The first matching generator wins.
				mappedFieldName = fm.Attributes[StringResolver.GetString(2924)].Value;
				break;
			}

			return true;
		}
		catch
		{
		}
		finally
		{
			SharePointUtils.DisposeWeb(web);
		}

		return false;
	}

	/// <summary>
	/// The mapping's target type and assembly are used where present. Whichever of the two equals
	/// the sentinel string, or both when there is no mapping, falls back to the part's own Type or
	/// Assembly. Assembly names go through
	/// GetCurrentQualifiedAssemblyName so they match what is loaded now.
	/// </summary>
	internal static System.Web.UI.WebControls.WebParts.WebPart CreateWebPartFromMapping(PageContext pageContext, TzSPWebPart x)
	{
		string assembly = StringResolver.GetString(78702);
		string type = StringResolver.GetString(78702);

		IUtilities ut = DataUtils.GetIOC<IUtilities>();
		if (null != x.Mapping)
		{
			type = x.Mapping.TargetType;
			assembly = x.Mapping.TargetAssembly;
			// A mapped assembly is normalized here, while a sentinel is left for the fallback
			// below, so the name is normalized once on either path.
			if (assembly != StringResolver.GetString(78702))
				assembly = ut.GetCurrentQualifiedAssemblyName(assembly);
		}
		if (type == StringResolver.GetString(78702))
			type = x.Type;

		if (assembly == StringResolver.GetString(78702))
			assembly = ut.GetCurrentQualifiedAssemblyName(x.Assembly);

		return InstantiateWebPart(pageContext, type, assembly);
	}

	/// <summary>
	/// Tries the reflected factory first. Any exception from it, including a failed cast, switches
	/// to importing the gallery file whose two properties equal type and assembly. Every failure,
	/// including the not-found exception thrown inside, is logged by the outer catch. Callers get
	/// either a web part or the final exception.
	/// </summary>
	private static System.Web.UI.WebControls.WebParts.WebPart InstantiateWebPart(PageContext pageContext, string type, string assembly)
	{
		System.Web.UI.WebControls.WebParts.WebPart wp = null;

		try
		{
			try
			{
				LogHelper.WriteInfoLog(StringResolver.GetString(78700), type, assembly);
				// A factory that returns null without throwing skips the gallery fallback and ends
				// in the exception below.
				wp = (System.Web.UI.WebControls.WebParts.WebPart)CreateInstanceViaFactory(type, assembly);
			}
			catch (Exception e)
			{
				LogHelper.WriteInfoLog(StringResolver.GetString(78681), type, assembly, e);

				SPFile sp = FindGalleryFile(pageContext.Web, type, assembly);

				if (null == sp)
					throw new Exception(string.Format(StringResolver.GetString(78794), type, assembly));

				using (Stream stm = sp.OpenBinaryStream())
				{
					using (XmlReader reader = XmlReader.Create(stm))
					{
						using (SPLimitedWebPartManager manager = pageContext.Page.GetLimitedWebPartManager(System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared))
						{
							try
							{
								string s;
								wp = manager.ImportWebPart(reader, out s);
							}
							finally
							{
								manager.Web.Dispose();
							}
						}
					}
				}
			}
		}
		catch
		{
			LogHelper.WriteInfoLog(StringResolver.GetString(77835), type, assembly);
		}

		if (null == wp)
			throw new Exception(string.Format(StringResolver.GetString(77903), type, assembly));

		return wp;
	}

	/// <summary>
	/// Looks up a public property by case-sensitive name, converts rawvalue to its type and sets
	/// it. A missing, read-only or unconvertible property is logged and skipped. A setter exception
	/// arrives wrapped in TargetInvocationException, so the inner exception is logged.
	/// </summary>
	internal static void SetWebPartProperty(string name, string rawvalue, System.Web.UI.WebControls.WebParts.WebPart wp)
	{
		try
		{
			PropertyInfo pi = wp.GetType().GetProperty(name);

			if (null == pi)
			{
				LogHelper.WriteInfoLog(StringResolver.GetString(78159), name, wp.Title);
				return;
			}

			if (!pi.CanWrite)
			{
				LogHelper.WriteInfoLog(StringResolver.GetString(78257), name, pi.PropertyType, wp.Title);
				return;
			}

			object av;
			if (!Utils.TryConvertStringToPropertyTypeValue(pi, rawvalue, out av))
			{
				LogHelper.WriteInfoLog(StringResolver.GetString(78174), name, rawvalue, pi.PropertyType, wp.Title);
				return;
			}

			pi.SetValue(wp, av, null);
		}
		catch (TargetInvocationException ex)
		{
			LogHelper.WriteInfoLog(StringResolver.GetString(78274), wp.Title, name, rawvalue, ex.InnerException);
		}
		catch (Exception ex)
		{
			LogHelper.WriteInfoLog(StringResolver.GetString(78274), wp.Title, name, rawvalue, ex);
		}
	}

	/// <summary>
	/// Scans every item of the web part gallery; a missing property reads as empty. Both values
	/// compare case-insensitively and the first match is returned, so a file with neither property
	/// matches only when both arguments are empty.
	/// </summary>
	private static SPFile FindGalleryFile(SPWeb web, string type, string assembly)
	{
		SPDocumentLibrary gallery = (SPDocumentLibrary)(web.GetCatalog(SPListTemplateType.WebPartCatalog));
		foreach (SPListItem i in gallery.Items)
		{
			SPFile file = i.File;
			string ctype = string.Empty;
			if (file.Properties.ContainsKey(StringResolver.GetString(79360)))
			{
				ctype = file.Properties[StringResolver.GetString(79360)].ToString();
			}
			string casm = string.Empty;
			if (file.Properties.ContainsKey(StringResolver.GetString(79376)))
			{
				casm = file.Properties[StringResolver.GetString(79376)].ToString();
			}

			if (0 != String.Compare(ctype, type, true))
				continue;
			if (0 != String.Compare(casm, assembly, true))
				continue;

			return file;
		}

		return null;
	}

	internal static object CreateInstanceViaFactory(string type, string assembly)
	{
		try
		{
			// Type.GetType returns null for an unknown name instead of throwing, so t may be null
			// when passed to the factory.
			Type t = Type.GetType(type + StringResolver.GetString(55416) + assembly);
			if (null == _resolvingContextType)
				_resolvingContextType = FindReferencedType(StringResolver.GetString(79456), StringResolver.GetString(79441));
			if (null == _resolvingContextType)
				return null;

			// The factory is a static non-public method looked up by name; without it the result
			// is null.
			MethodInfo mi = _resolvingContextType.GetMethod(StringResolver.GetString(79526), BindingFlags.Static | BindingFlags.NonPublic);
			if (null == mi)
				return null;

			// Exceptions thrown by the factory arrive wrapped in TargetInvocationException and are
			// rethrown after logging, which triggers InstantiateWebPart's fallback.
			return mi.Invoke(null, new object[] { t });
		}
		catch (Exception e)
		{
			LogHelper.WriteInfoLog(StringResolver.GetString(79537), type, assembly, e);
			throw;
		}
	}

	private static Type FindReferencedType(string type, string assembly)
	{
		AssemblyName[] referencedAssemblies = Assembly.GetExecutingAssembly().GetReferencedAssemblies();
		for (int i = 0; i < referencedAssemblies.Length; i++)
		{
			AssemblyName assemblyName = referencedAssemblies[i];

			string an1 = assemblyName.FullName.Substring(0, assemblyName.FullName.IndexOf(','));
			string an2 = assembly.Substring(0, assembly.IndexOf(',') == -1 ? assembly.Length : assembly.IndexOf(','));
			if (0 != string.Compare(an1, an2, true))
				continue;

			Type tx = Assembly.Load(assemblyName.FullName).GetType(type);
			if (null != tx)
				return tx;
		}
		return null;
	}

	/// <summary>
	/// True when the pattern occurs anywhere in the input.
	/// </summary>
	public static bool IsVtiHistoryPath(string htmlWithLinks)
	{
		return _vtiHistoryRegex.IsMatch(htmlWithLinks);
	}

	/// <summary>
	/// Returns true only when every link, link text and image source resolved. Parse errors other
	/// than TagNotClosed, or any unexpected failure, return the original HTML and false. Failures
	/// on a single node are swallowed, and that node keeps whatever was already rewritten.
	/// </summary>
	public static bool RewriteHtmlLinks(
		string htmlWithLinks,
		string libraryId,
		out string htmlWithResolvedLinks,
		out List<string> unmatchedLinks
		)
	{
		bool okay = true;
		unmatchedLinks = new List<string>();

		HtmlDocument doc = new HtmlDocument();
		try
		{
			ILinkResolver lr = LinkResolverFactory.GetLinkResolver(libraryId);
			doc.LoadHtml(htmlWithLinks);
			if (doc.ParseErrors != null)
			{
				if (doc.ParseErrors.Count() > 0)
				{
					foreach (HtmlParseError error in doc.ParseErrors)
					{
						if (error.Code != HtmlParseErrorCode.TagNotClosed)
						{
							htmlWithResolvedLinks = htmlWithLinks;
							return false;
						}
					}
				}
			}
			// Keeps tag and attribute name case as written when the document is saved.
			doc.OptionOutputOriginalCase = true;

			var links = doc.DocumentNode.SelectNodes(StringResolver.GetString(78362));

			if (null != links)
			{
				foreach (var link in links)
				{
					try
					{
						var att = link.Attributes[StringResolver.GetString(78367)];
						string desturl;
						bool success = lr.TryGetMatchingTargetItemUrl(att.Value, out desturl);
						// The attribute value is added without a duplicate check, unlike link text
						// and image sources.
						if (success == false)
							unmatchedLinks.Add(att.Value);
						okay &= success;
						// Written even on failure, so the attribute takes whatever the resolver
						// put in desturl.
						att.Value = desturl;
						var innerText = link.InnerText;
						if (!string.IsNullOrEmpty(innerText))
						{
							try
							{
								string desturl2;
								success = lr.TryGetMatchingTargetItemUrl(innerText, out desturl2);
								if (success == false)
								{
									if (unmatchedLinks.Contains(innerText) == false)
										unmatchedLinks.Add(innerText);
								}
								okay &= success;

								// When the text occurs in InnerHtml only those occurrences are
								// replaced, which preserves markup such as "<b>old</b>". Otherwise
								// the whole InnerHtml becomes the resolved value.
								if (innerText != desturl2)
								{
									if (link.InnerHtml.Contains(innerText))
									{
										link.InnerHtml = link.InnerHtml.Replace(innerText, desturl2);
									}
									else
									{
										link.InnerHtml = desturl2;
									}
								}
							}
							catch { }
						}
					}
					catch { }
				}
			}

			var images = doc.DocumentNode.SelectNodes(StringResolver.GetString(78394));
			if (null != images)
			{
				foreach (var image in images)
				{
					try
					{
						var att = image.Attributes[StringResolver.GetString(78399)];
						string desturl;
						// libraryId is passed as the ecmType argument here.
						bool success = TryResolveDecodedUrl(att.Value, libraryId, out desturl);
						if (success == false)
						{
							if (unmatchedLinks.Contains(att.Value) == false)
								unmatchedLinks.Add(att.Value);
						}
						okay &= success;
						att.Value = desturl;
					}
					catch { }
				}
			}

			StringBuilder sb = new StringBuilder();
			using (StringWriter sw = new StringWriter(sb))
			{
				doc.Save(sw);
			}
			htmlWithResolvedLinks = sb.ToString();
			return okay;
		}
		catch
		{
			htmlWithResolvedLinks = htmlWithLinks;
			return false;
		}
		finally
		{
			doc = null;
		}
	}

	/// <summary>
	/// Input starting with '{' or ending with '}' is only uppercased and returns false. Anything
	/// else is uppercased, wrapped in two resolved strings, and returns true; e.g. "ab-cd" becomes
	/// the wrapped "AB-CD". Empty input throws at the index check.
	/// </summary>
	public static bool NormalizeGuidString(string input, out string repaired)
	{
		if ('{' == input[0] || '}' == input[input.Length - 1])
		{
			repaired = input.ToUpper();
			return false;
		}

		repaired = string.Concat(StringResolver.GetString(58316), input.ToUpper(), StringResolver.GetString(58314));

		return true;
	}

	/// <summary>
	/// Returns null for a null or empty id, and also when the container lookup throws, after
	/// logging it.
	/// </summary>
	public static IFullWebPartFixer GetWebPartFixer(string webpartFixerGuid)
	{
		if (string.IsNullOrEmpty(webpartFixerGuid))
			return null;

		try
		{
			return DataUtils.GetIOC<IFullWebPartFixer>(webpartFixerGuid);
		}
		catch (System.Exception ex)
		{
			Log.WriteLine(LogLevel.Error, StringResolver.GetString(38446), StringResolver.GetString(79571), webpartFixerGuid, ex);
			return null;
		}
	}

	/// <summary>
	/// True only when the name equals a table entry and the type equals one of two resolved
	/// strings, both by case-sensitive comparison.
	/// </summary>
	public static bool IsExcludedName(string webpartName, string webpartType)
	{
		foreach (string s in _excludedWebPartNames)
		{
			if (0 == String.Compare(webpartName, s))
			{
				if (0 == String.Compare(webpartType, StringResolver.GetString(79623)))
				{
					return true;
				}

				if (0 == String.Compare(webpartType, StringResolver.GetString(79624)))
				{
					return true;
				}
			}
		}
		return false;
	}

	public static string StripLinkDecorations(string htmlWithLinks)
	{
		// Two case-insensitive pattern removals run one after the other; the second works on the
		// output of the first.
		var val = System.Text.RegularExpressions.Regex.Replace(htmlWithLinks, StringResolver.GetString(79719), string.Empty, RegexOptions.IgnoreCase | RegexOptions.Compiled);
		htmlWithLinks = val;
		htmlWithLinks = System.Text.RegularExpressions.Regex.Replace(htmlWithLinks, StringResolver.GetString(79730),
			string.Empty, RegexOptions.IgnoreCase
			| RegexOptions.Compiled);
		return htmlWithLinks;
	}
}
