/*
 * Exposes the Versions web service operations as methods that each take the service URL, get a new
 * Versions client from GetService, write an INFO01 log line, make one call and dispose the client
 * before returning its result. GetService reads credentials and proxy from instance state. The
 * Credentials property wins over the NetworkConfiguration's TargetCredentials. A proxy taken from
 * the configuration is kept in the Proxy field for later calls. Either Credentials or
 * NetworkConfiguration must be set before any service method is called.
 */
using System;
using Talnelio.Common.SPWebServicesHelper.SPS2003VersionsWs;
using Talnelio.Common.SPWebServicesHelper.WSWrappers;
using System.Xml;
using System.Net;
namespace Talnelio.Common.SPHandlerBase.WSWrappers
{
public class SPS2003VersionsWsWrapper : WSWrapperBase
{
	#region fields
	// SPNetworkConfiguration object that has the credentials needed to
	// communicate with the network of the web services
	private SPNetworkConfiguration _config;
	/// <summary>
	/// When non-null, overrides the configuration's TargetCredentials for every client built
	/// afterwards.
	/// </summary>
	private ICredentials _credentials;
	/// <summary>
	/// Proxy for new clients; GetService fills it from the configuration the first time it is null,
	/// then reuses it.
	/// </summary>
	private IWebProxy _proxy;
	#endregion fields
	#region constructor
	/// <summary>
	/// Leaves the configuration null, so Credentials or NetworkConfiguration must be assigned
	/// first, otherwise GetService dereferences the null configuration.
	/// </summary>
	public SPS2003VersionsWsWrapper()
	{}

	public SPS2003VersionsWsWrapper(SPNetworkConfiguration config)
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
	/// Credentials are resolved again on each call, but a proxy fetched from the configuration is
	/// stored in _proxy. Later proxy changes in the configuration are therefore ignored until Proxy
	/// is set back to null. If GetProxySettings returns null, the configuration is asked again next
	/// time.
	/// </summary>
	private Versions GetService(string serviceUrl)
	{
		ICredentials tmpCredentials = _credentials ?? _config.TargetCredentials;
		Versions tmpService
			= new Versions(serviceUrl, tmpCredentials);
		if(tmpService == null)
		{
			throw(new Exception("Failed creating web service 'Versions'"));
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
	#region function_DeleteAllVersions
	public System.Xml.XmlNode DeleteAllVersions(string serviceUrl, string fileName)
	{
		System.Xml.XmlNode tmpReturnValue;
		// The result is read inside the using block so it outlives the disposed client; an
		// exception from the call propagates after disposal.
		using(Versions tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "DeleteAllVersions" + " WebService");
			tmpReturnValue = tmpService.DeleteAllVersions(fileName);
			}
		return tmpReturnValue;
		}
	#endregion function_DeleteAllVersions

	#region function_DeleteVersion
	public System.Xml.XmlNode DeleteVersion(string serviceUrl, string fileName, string fileVersion)
	{
		System.Xml.XmlNode tmpReturnValue;
		using(Versions tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "DeleteVersion" + " WebService");
			tmpReturnValue = tmpService.DeleteVersion(fileName, fileVersion);
			}
		return tmpReturnValue;
		}
	#endregion function_DeleteVersion

	#region function_RestoreVersion
	public System.Xml.XmlNode RestoreVersion(string serviceUrl, string fileName, string fileVersion)
	{
		System.Xml.XmlNode tmpReturnValue;
		using(Versions tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "RestoreVersion" + " WebService");
			tmpReturnValue = tmpService.RestoreVersion(fileName, fileVersion);
			}
		return tmpReturnValue;
		}
	#endregion function_RestoreVersion

	#region function_GetVersions
	public System.Xml.XmlNode GetVersions(string serviceUrl, string fileName)
	{
		System.Xml.XmlNode tmpReturnValue;
		using(Versions tmpService = GetService(serviceUrl))
		{
			Log.WriteLine(LogLevel.INFO01, "SPHandlerBase", "Calling " + "GetVersions" + " WebService");
			tmpReturnValue = tmpService.GetVersions(fileName);
			}
		return tmpReturnValue;
		}
	#endregion function_GetVersions

	#endregion public methods
	}
}
