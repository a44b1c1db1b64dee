/*
 * Exposes the WebPartPagesWebService operations as methods that each create their own client for
 * the given URL via GetService. Each method logs the operation at INFO01, makes one call and
 * disposes the client, returning the service's result unchanged. Most operations return strings;
 * GetWebPartProperties returns an XmlNode, AddWebPart returns a Guid, and SaveWebPart and
 * DeleteWebPart return nothing. GetService takes credentials from the Credentials property, or
 * else from the NetworkConfiguration. It takes the proxy from the Proxy property, or else fetches
 * it from the configuration once and caches it.
 */
using System;
using Talnelio.Common.SPWebServicesHelper.SPS2003WebPartWs;
using Talnelio.Common.SPWebServicesHelper.WSWrappers;
using System.Xml;
using System.Net;
namespace Talnelio.Common.SPHandlerBase.WSWrappers
{
public class SPS2003WebPartWsWrapper : WSWrapperBase
{
	#region fields
	// SPNetworkConfiguration object that has the credentials needed to
	// communicate with the network of the web services
	private SPNetworkConfiguration _config;
	/// <summary>
	/// Explicit credentials; when null, GetService uses the configuration's TargetCredentials.
	/// </summary>
	private ICredentials _credentials;
	/// <summary>
	/// Shared proxy for new clients, filled from the configuration on first need and kept
	/// afterwards.
	/// </summary>
	private IWebProxy _proxy;
	#endregion fields
	#region constructor
	/// <summary>
	/// Leaves _config null; Credentials or NetworkConfiguration must be assigned before any service
	/// method runs.
	/// </summary>
	public SPS2003WebPartWsWrapper()
	{}

	/// <summary>
	/// Rejects a null configuration so credentials and proxy can always be derived from it.
	/// </summary>
	public SPS2003WebPartWsWrapper(SPNetworkConfiguration config)
	{
		if (config == null)
		{
			throw new ArgumentNullException("config");
		}

		_config = config;
	}
	#endregion constructor
	#region properties
	public SPNetworkConfiguration NetworkConfiguration
	{
		get { return _config; }
		set { _config = value; }
	}

	public ICredentials Credentials
	{
		get { return _credentials;	}
		set { _credentials = value;	}
	}

	public IWebProxy Proxy
	{
		get { return _proxy; }
		set { _proxy = value; }
	}
	#endregion properties
	#region private methods
	#endregion private methods
	/// <summary>
	/// Credential lookup happens on every call, while the proxy is looked up in the configuration
	/// only while _proxy is null. Once found, it is written back to _proxy and reused. To pick up
	/// new proxy settings from the configuration, assign null to Proxy.
	/// </summary>
	private WebPartPagesWebService GetService(string serviceUrl)
	{
		ICredentials tmpCredentials = _credentials ?? _config.TargetCredentials;
		WebPartPagesWebService tmpService
			= new WebPartPagesWebService(serviceUrl, tmpCredentials);
		if(tmpService == null)
		{
			throw(new Exception("Failed creating web service 'WebPartPagesWebService'"));
			}
		IWebProxy tmpProxy = _proxy;
		if(_proxy == null && _config != null)
		{
			tmpProxy = _proxy = _config.GetProxySettings();
			}
		if(tmpProxy != null)
		{
			tmpService.Proxy = tmpProxy;
			}
		return tmpService;
		}
	#region public methods
	#region function_GetWebPartPageDocument
	public string GetWebPartPageDocument(string serviceUrl, string documentName)
	{
		string tmpReturnValue;
		// The returned string is copied out before the using block disposes the client; exceptions
		// from the call propagate after disposal.
		using(WebPartPagesWebService tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "GetWebPartPageDocument" + " WebService");
			tmpReturnValue = tmpService.GetWebPartPageDocument(documentName);
			}
		return tmpReturnValue;
		}
	#endregion function_GetWebPartPageDocument

	#region function_RenderWebPartForEdit
	public string RenderWebPartForEdit(string serviceUrl, string webPartXml)
	{
		string tmpReturnValue;
		using(WebPartPagesWebService tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "RenderWebPartForEdit" + " WebService");
			tmpReturnValue = tmpService.RenderWebPartForEdit(webPartXml);
			}
		return tmpReturnValue;
		}
	#endregion function_RenderWebPartForEdit

	#region function_GetXmlDataFromDataSource
	public string GetXmlDataFromDataSource(string serviceUrl, string queryXml)
	{
		string tmpReturnValue;
		using(WebPartPagesWebService tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "GetXmlDataFromDataSource" + " WebService");
			tmpReturnValue = tmpService.GetXmlDataFromDataSource(queryXml);
			}
		return tmpReturnValue;
		}
	#endregion function_GetXmlDataFromDataSource

	#region function_AddWebPart
	/// <summary>
	/// Returns the service's Guid unchanged; GetWebPart, SaveWebPart and DeleteWebPart take a
	/// storageKey Guid together with the same Storage type and forward it as is.
	/// </summary>
	public System.Guid AddWebPart(string serviceUrl, string pageUrl, string webPartXml, Storage storage)
	{
		System.Guid tmpReturnValue;
		using(WebPartPagesWebService tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "AddWebPart" + " WebService");
			tmpReturnValue = tmpService.AddWebPart(pageUrl, webPartXml, storage);
			}
		return tmpReturnValue;
		}
	#endregion function_AddWebPart

	#region function_GetWebPart
	/// <summary>
	/// Forwards pageurl, storageKey and storage in that order; the markup comes back as a string.
	/// </summary>
	public string GetWebPart(string serviceUrl, string pageurl, Guid storageKey, Storage storage)
	{
		string tmpReturnValue;
		using(WebPartPagesWebService tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "GetWebPart" + " WebService");
			tmpReturnValue = tmpService.GetWebPart(pageurl, storageKey, storage);
			}
		return tmpReturnValue;
		}
	#endregion function_GetWebPart

	#region function_GetWebPartProperties
	public System.Xml.XmlNode GetWebPartProperties(string serviceUrl, string pageUrl, Storage storage)
	{
		System.Xml.XmlNode tmpReturnValue;
		using(WebPartPagesWebService tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "GetWebPartProperties" + " WebService");
			tmpReturnValue = tmpService.GetWebPartProperties(pageUrl, storage);
			}
		return tmpReturnValue;
		}
	#endregion function_GetWebPartProperties

	#region function_SaveWebPart
	/// <summary>
	/// Returns nothing; completion without an exception is the only sign the save ran.
	/// </summary>
	public void SaveWebPart(string serviceUrl, string pageUrl, Guid storageKey, string webPartXml, Storage storage)
	{
		using(WebPartPagesWebService tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "SaveWebPart" + " WebService");
			tmpService.SaveWebPart(pageUrl, storageKey, webPartXml, storage);
			}
		}
	#endregion function_SaveWebPart

	#region function_DeleteWebPart
	/// <summary>
	/// Void like SaveWebPart; the client is disposed even if the delete call throws.
	/// </summary>
	public void DeleteWebPart(string serviceUrl, string pageUrl, Guid storageKey, Storage storage)
	{
		using(WebPartPagesWebService tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "DeleteWebPart" + " WebService");
			tmpService.DeleteWebPart(pageUrl, storageKey, storage);
			}
		}
	#endregion function_DeleteWebPart

	#region function_GetWebPartPageConnectionInfo
	/// <summary>
	/// Forwards all four strings unchanged, including lcid, which stays a string rather than a
	/// number.
	/// </summary>
	public string GetWebPartPageConnectionInfo(string serviceUrl, string sourcePageUrl, string sourcePageContents, string providerPartID, string lcid)
	{
		string tmpReturnValue;
		using(WebPartPagesWebService tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "GetWebPartPageConnectionInfo" + " WebService");
			tmpReturnValue = tmpService.GetWebPartPageConnectionInfo(sourcePageUrl, sourcePageContents, providerPartID, lcid);
			}
		return tmpReturnValue;
		}
	#endregion function_GetWebPartPageConnectionInfo

	#region function_GetWebPartCrossPageCompatibility
	/// <summary>
	/// Passes source and target page URLs and contents with providerPartID and lcid, in the
	/// service's parameter order.
	/// </summary>
	public string GetWebPartCrossPageCompatibility(string serviceUrl, string sourcePageUrl, string sourcePageContents, string targetPageUrl, string targetPageContents, string providerPartID, string lcid)
	{
		string tmpReturnValue;
		using(WebPartPagesWebService tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "GetWebPartCrossPageCompatibility" + " WebService");
			tmpReturnValue = tmpService.GetWebPartCrossPageCompatibility(sourcePageUrl, sourcePageContents, targetPageUrl, targetPageContents, providerPartID, lcid);
			}
		return tmpReturnValue;
		}
	#endregion function_GetWebPartCrossPageCompatibility

	#endregion public methods
	}
}
