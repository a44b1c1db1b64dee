/*
 * Exposes the Views web service operations as one method each. Every method takes the service URL,
 * builds a fresh Views client through GetService, logs the operation name at INFO01, forwards its
 * remaining arguments unchanged and disposes the client before returning. Credentials come from
 * the Credentials property if set, else from the NetworkConfiguration. The proxy is taken from the
 * Proxy property, or fetched once from the configuration and then cached there. No client is kept
 * between calls, so each method is independent of the order of calls.
 */
using System;
using Talnelio.Common.SPWebServicesHelper.SPS2003ViewsWs;
using Talnelio.Common.SPWebServicesHelper.WSWrappers;
using System.Xml;
using System.Net;
namespace Talnelio.Common.SPHandlerBase.WSWrappers
{
public class SPS2003ViewsWsWrapper : WSWrapperBase
{
	#region fields
	// SPNetworkConfiguration object that has the credentials needed to
	// communicate with the network of the web services
	private SPNetworkConfiguration _config;
	/// <summary>
	/// Takes precedence over the configuration's TargetCredentials; null means fall back to the
	/// configuration.
	/// </summary>
	private ICredentials _credentials;
	/// <summary>
	/// Cached proxy shared by all later clients once GetService has filled it from the
	/// configuration.
	/// </summary>
	private IWebProxy _proxy;
	#endregion fields
	#region constructor
	/// <summary>
	/// With this constructor the configuration is null; set Credentials or NetworkConfiguration
	/// before any call, or GetService fails when resolving credentials.
	/// </summary>
	public SPS2003ViewsWsWrapper()
	{}

	public SPS2003ViewsWsWrapper(SPNetworkConfiguration config)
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
	/// If _credentials is set, the ?? never touches _config, so a null configuration is tolerated
	/// here. The proxy is cached in _proxy on first lookup and reused until Proxy is reset to null.
	/// A null result from GetProxySettings leaves the client's own proxy setting in place.
	/// </summary>
	private Views GetService(string serviceUrl)
	{
		ICredentials tmpCredentials = _credentials ?? _config.TargetCredentials;
		Views tmpService
			= new Views(serviceUrl, tmpCredentials);
		if(tmpService == null)
		{
			throw(new Exception("Failed creating web service 'Views'"));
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
	#region function_GetViewCollection
	public System.Xml.XmlNode GetViewCollection(string serviceUrl, string listName)
	{
		System.Xml.XmlNode tmpReturnValue;
		// Capturing the result inside using keeps it available after the client is disposed;
		// failures still dispose the client before propagating.
		using(Views tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "GetViewCollection" + " WebService");
			tmpReturnValue = tmpService.GetViewCollection(listName);
			}
		return tmpReturnValue;
		}
	#endregion function_GetViewCollection

	#region function_UpdateViewHtml
	/// <summary>
	/// Forwards the fourteen view arguments in the same order; each XmlNode goes to the service as
	/// given, including null.
	/// </summary>
	public System.Xml.XmlNode UpdateViewHtml(string serviceUrl, string listName, string viewName, XmlNode viewProperties, XmlNode toolbar, XmlNode viewHeader, XmlNode viewBody, XmlNode viewFooter, XmlNode viewEmpty, XmlNode rowLimitExceeded, XmlNode query, XmlNode viewFields, XmlNode aggregations, XmlNode formats, XmlNode rowLimit)
	{
		System.Xml.XmlNode tmpReturnValue;
		using(Views tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "UpdateViewHtml" + " WebService");
			tmpReturnValue = tmpService.UpdateViewHtml(listName, viewName, viewProperties, toolbar, viewHeader, viewBody, viewFooter, viewEmpty, rowLimitExceeded, query, viewFields, aggregations, formats, rowLimit);
			}
		return tmpReturnValue;
		}
	#endregion function_UpdateViewHtml

	#region function_UpdateView
	public System.Xml.XmlNode UpdateView(string serviceUrl, string listName, string viewName, XmlNode viewProperties, XmlNode query, XmlNode viewFields, XmlNode aggregations, XmlNode formats, XmlNode rowLimit)
	{
		System.Xml.XmlNode tmpReturnValue;
		using(Views tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "UpdateView" + " WebService");
			tmpReturnValue = tmpService.UpdateView(listName, viewName, viewProperties, query, viewFields, aggregations, formats, rowLimit);
			}
		return tmpReturnValue;
		}
	#endregion function_UpdateView

	#region function_AddView
	public System.Xml.XmlNode AddView(string serviceUrl, string listName, string viewName, XmlNode viewFields, XmlNode query, XmlNode rowLimit, string type, bool makeViewDefault)
	{
		System.Xml.XmlNode tmpReturnValue;
		using(Views tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "AddView" + " WebService");
			tmpReturnValue = tmpService.AddView(listName, viewName, viewFields, query, rowLimit, type, makeViewDefault);
			}
		return tmpReturnValue;
		}
	#endregion function_AddView

	#region function_DeleteView
	/// <summary>
	/// Returns nothing; success means only that the call did not throw.
	/// </summary>
	public void DeleteView(string serviceUrl, string listName, string viewName)
	{
		using(Views tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "DeleteView" + " WebService");
			tmpService.DeleteView(listName, viewName);
			}
		}
	#endregion function_DeleteView

	#region function_GetViewHtml
	public System.Xml.XmlNode GetViewHtml(string serviceUrl, string listName, string viewName)
	{
		System.Xml.XmlNode tmpReturnValue;
		using(Views tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "GetViewHtml" + " WebService");
			tmpReturnValue = tmpService.GetViewHtml(listName, viewName);
			}
		return tmpReturnValue;
		}
	#endregion function_GetViewHtml

	#region function_GetView
	public System.Xml.XmlNode GetView(string serviceUrl, string listName, string viewName)
	{
		System.Xml.XmlNode tmpReturnValue;
		using(Views tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "GetView" + " WebService");
			tmpReturnValue = tmpService.GetView(listName, viewName);
			}
		return tmpReturnValue;
		}
	#endregion function_GetView

	#endregion public methods
	}
}
