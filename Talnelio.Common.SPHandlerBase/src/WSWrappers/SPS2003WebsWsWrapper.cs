/*
 * Exposes the Webs web service operations as methods taking the service URL plus any operation
 * arguments. Each method builds a new Webs client through GetService, logs the operation at
 * INFO01, makes the call and disposes the client, returning the XmlNode unchanged. GetService
 * prefers the Credentials property over the NetworkConfiguration's TargetCredentials. It uses the
 * Proxy property, or fetches and caches a proxy from the configuration when that property is null.
 */
using System;
using Talnelio.Common.SPWebServicesHelper.SPS2003WebsWs;
using Talnelio.Common.SPWebServicesHelper.WSWrappers;
using System.Xml;
using System.Net;
namespace Talnelio.Common.SPHandlerBase.WSWrappers
{
public class SPS2003WebsWsWrapper : WSWrapperBase
{
	#region fields
	// SPNetworkConfiguration object that has the credentials needed to
	// communicate with the network of the web services
	private SPNetworkConfiguration _config;
	/// <summary>
	/// Overrides the configuration's TargetCredentials when set.
	/// </summary>
	private ICredentials _credentials;
	/// <summary>
	/// Filled from the configuration by GetService when null, then reused for every later client.
	/// </summary>
	private IWebProxy _proxy;
	#endregion fields
	#region constructor
	/// <summary>
	/// Configuration stays null here; set Credentials or NetworkConfiguration before calling any
	/// service method.
	/// </summary>
	public SPS2003WebsWsWrapper()
	{}

	public SPS2003WebsWsWrapper(SPNetworkConfiguration config)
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
	/// A proxy fetched from the configuration is cached in _proxy, so configuration changes after
	/// the first call are ignored until Proxy is set to null.
	/// </summary>
	private Webs GetService(string serviceUrl)
	{
		ICredentials tmpCredentials = _credentials ?? _config.TargetCredentials;
		Webs tmpService
			= new Webs(serviceUrl, tmpCredentials);
		if(tmpService == null)
		{
			throw(new Exception("Failed creating web service 'Webs'"));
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
	#region function_GetAllSubWebCollection
	/// <summary>
	/// Takes no argument beyond the URL; the client built for serviceUrl decides which site is
	/// queried.
	/// </summary>
	public System.Xml.XmlNode GetAllSubWebCollection(string serviceUrl)
	{
		System.Xml.XmlNode tmpReturnValue;
		using(Webs tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "GetAllSubWebCollection" + " WebService");
			tmpReturnValue = tmpService.GetAllSubWebCollection();
			}
		return tmpReturnValue;
		}
	#endregion function_GetAllSubWebCollection

	#region function_GetListTemplates
	public System.Xml.XmlNode GetListTemplates(string serviceUrl)
	{
		System.Xml.XmlNode tmpReturnValue;
		using(Webs tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "GetListTemplates" + " WebService");
			tmpReturnValue = tmpService.GetListTemplates();
			}
		return tmpReturnValue;
		}
	#endregion function_GetListTemplates

	#region function_GetWeb
	/// <summary>
	/// Only this method passes a second URL; webUrl goes to the service while serviceUrl selects
	/// the endpoint.
	/// </summary>
	public System.Xml.XmlNode GetWeb(string serviceUrl, string webUrl)
	{
		System.Xml.XmlNode tmpReturnValue;
		using(Webs tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "GetWeb" + " WebService");
			tmpReturnValue = tmpService.GetWeb(webUrl);
			}
		return tmpReturnValue;
		}
	#endregion function_GetWeb

	#region function_GetWebCollection
	public System.Xml.XmlNode GetWebCollection(string serviceUrl)
	{
		System.Xml.XmlNode tmpReturnValue;
		using(Webs tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "GetWebCollection" + " WebService");
			tmpReturnValue = tmpService.GetWebCollection();
			}
		return tmpReturnValue;
		}
	#endregion function_GetWebCollection

	#endregion public methods
	}
}
