/*
 * Wraps one SPS2003NetworkConfiguration from the handler library, exposes its settings as
 * pass-through properties, and re-raises its Modified event with the wrapper as sender. A wrapper
 * is built from a server name and credentials, from an existing configuration object, or from XML
 * produced by GetNetworkConfigurationXml. Each constructor subscribes to Modified as its last
 * step, and Dispose removes that subscription.
 */
using System;

using System.Collections.Generic;

using System.Net;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// The SPS2003NetworkConfigurationWrapper object is used to provide network configuration for the 
    /// SPS2003 info store managers and locators 
    /// </summary>
    public class SPS2003NetworkConfigurationWrapper
    {
        #region Ctors

        /// <summary>
        /// The server name fills both the domain name and the cluster address. The separator is "@"
        /// when the user name contains one, so "admin@corp" gives "@"; otherwise it is "//".
        /// </summary>
        public SPS2003NetworkConfigurationWrapper(string serverName, string userName, string password)
        {           
            _sps2003NetworkConfiguration = new Talnelio.Common.SPS2003Handler.SPS2003NetworkConfiguration();
            _sps2003NetworkConfiguration.SetGlobalCredentials(userName, password);
            _sps2003NetworkConfiguration.SPSServerDomainName = serverName;
            _sps2003NetworkConfiguration.SPS2003ClusterAddress = serverName;
            _sps2003NetworkConfiguration.DomainNameSeparator = userName.Contains("@") ? "@" : "//";            

            _sps2003NetworkConfiguration.Modified += OnSps2003NetworkConfigurationModified;
        }

        /// <summary>
        /// Wraps the given object itself, so changes made through this wrapper are seen by every
        /// other holder of that reference, and its Modified events reach this wrapper.
        /// </summary>
        public SPS2003NetworkConfigurationWrapper(Talnelio.Common.SPS2003Handler.SPS2003NetworkConfiguration sps2003NetworkConfiguration)
        {
            _sps2003NetworkConfiguration = sps2003NetworkConfiguration;

            _sps2003NetworkConfiguration.Modified += OnSps2003NetworkConfigurationModified;
        }

        public SPS2003NetworkConfigurationWrapper(string configurationXml)
        {
            _sps2003NetworkConfiguration = new Talnelio.Common.SPS2003Handler.SPS2003NetworkConfiguration();
            // A null or empty string leaves a new default configuration. The subscription comes
            // after SetFromXml so it attaches to whichever instance the import produced.
            if(!string.IsNullOrEmpty(configurationXml))
            {
                SetFromXml(configurationXml);
            }

            _sps2003NetworkConfiguration.Modified += OnSps2003NetworkConfigurationModified;
        }


        /// <summary>
        /// Detaches the handler from the wrapped configuration's Modified event; until then the
        /// configuration keeps a reference to this wrapper through that handler.
        /// </summary>
        public void Dispose()
        {
            _sps2003NetworkConfiguration.Modified -= OnSps2003NetworkConfigurationModified;
        }
        #endregion

        public Talnelio.Common.SPS2003Handler.SPS2003NetworkConfiguration _sps2003NetworkConfiguration;

        public event NetworkConfigurationEventHandler Modified;

        void OnSps2003NetworkConfigurationModified(object sender, EventArgs e)
        {
            // Both the sender and the args payload are this wrapper, and the null check skips
            // raising the event when nobody has subscribed.
            if (Modified != null) Modified(this, new NetworkConfigurationEventArgs(this));
        }

        /// <summary>
        /// Converts the configuration to an xml text
        /// </summary>
        /// <returns></returns>
        public string GetNetworkConfigurationXml()
        {
            return _sps2003NetworkConfiguration.ExportToXml();
        }

        /// <summary>
        /// Sets the configuration from an xml text, created by GetNetworkConfigurationXml function
        /// </summary>
        /// <param name="xmlConfiguration">xml configuration</param>
        public void SetFromXml(string xmlConfiguration)
        {
            // Replaces the wrapped instance instead of updating it in place, so a configuration
            // obtained earlier from GetManagerNetworkConfiguration keeps its old values.
            _sps2003NetworkConfiguration = Talnelio.Common.SPS2003Handler.SPS2003NetworkConfiguration.ImportFromXml(xmlConfiguration);
        }

        public void SetGlobalCredentials(string userName, string password)
        {
            _sps2003NetworkConfiguration.SetGlobalCredentials(userName, password);
        }

        #region Manager network configuration interface

        /// <summary>
        /// Gets the manager network configuration for the SPS2003 info store.
        /// </summary>
        /// <returns></returns>
        public Talnelio.Common.SPS2003Handler.SPS2003NetworkConfiguration GetManagerNetworkConfiguration()
        {
            // Returns the live wrapped instance, not a copy.
            return _sps2003NetworkConfiguration;
        }

        public string CentralAdminWebSite
        {
            get { return _sps2003NetworkConfiguration.CentralAdminWebSite; }
            set { _sps2003NetworkConfiguration.CentralAdminWebSite = value; }
        }

        public string ConfigDBSQLServerInstance
        {
            get { return _sps2003NetworkConfiguration.ConfigDbsqlServerInstance; }
            set { _sps2003NetworkConfiguration.ConfigDbsqlServerInstance = value; }
        }

        public NetworkCredential GlobalCredentials
        {
            // Read-only here; credentials change through SetGlobalCredentials.
            get { return _sps2003NetworkConfiguration.GlobalCredentials; }
        }

        public bool ResolveSQLServerHostnameToIP
        {
            get { return _sps2003NetworkConfiguration.ResolveSQLServerHostnameToIP; }
            set { _sps2003NetworkConfiguration.ResolveSQLServerHostnameToIP = value; }
        }

        public string SPS2003ClusterAddress
        {
            get { return _sps2003NetworkConfiguration.SPS2003ClusterAddress; }
            set { _sps2003NetworkConfiguration.SPS2003ClusterAddress = value; }
        }
       
        public IPAddress SPS2003ClusterIP
        {
            get { return _sps2003NetworkConfiguration.SPS2003ClusterIP; }
            set { _sps2003NetworkConfiguration.SPS2003ClusterIP = value; }
        }

        public FarmType SPS2003FarmType
        {
            // Converts between the two FarmType enums by numeric value, so their members must keep
            // matching numbers.
            get { return (FarmType)_sps2003NetworkConfiguration.SPS2003FarmType; }
            set { _sps2003NetworkConfiguration.SPS2003FarmType = (Talnelio.Common.SPS2003Handler.FarmType)value; }
        }

        public string SPSServerDomainName
        {
            get { return _sps2003NetworkConfiguration.SPSServerDomainName; }
            set { _sps2003NetworkConfiguration.SPSServerDomainName = value; }
        }

        public Talnelio.Common.SPS2003Handler.SharePointType SharePointType
        {
            get { return _sps2003NetworkConfiguration.SharePointType; }
            set { _sps2003NetworkConfiguration.SharePointType = value; }
        }

        public NetworkCredential SqlServerCredentials
        {
            get { return _sps2003NetworkConfiguration.SqlServerCredentials; }
            set { _sps2003NetworkConfiguration.SqlServerCredentials = value; }
        }

        public NetworkCredential TargetCredentials
        {
            get { return _sps2003NetworkConfiguration.TargetCredentials; }
            set { _sps2003NetworkConfiguration.TargetCredentials = value; }
        }

        public Talnelio.Common.SPS2003Handler.VirtualServerCollection VirtualServers
        {
            get { return _sps2003NetworkConfiguration.VirtualServers; }
            set
            {
                // Assigning the collection already held returns early; otherwise Clear below would
                // empty it before AddRange copies from it.
                if (value != null && ReferenceEquals(value, _sps2003NetworkConfiguration.VirtualServers))
                {
                    return;
                }

                // The wrapped configuration keeps its own collection object: one is created if
                // missing, otherwise it is cleared. The items of value are then copied into it, so
                // later changes to value are not reflected.
                if (_sps2003NetworkConfiguration.VirtualServers == null)
                {
                    _sps2003NetworkConfiguration.VirtualServers = new Talnelio.Common.SPS2003Handler.VirtualServerCollection();
                }
                else
                {
                    _sps2003NetworkConfiguration.VirtualServers.Clear();
                }

                _sps2003NetworkConfiguration.VirtualServers.AddRange(value);
            }
        }
        #endregion


    } // class SPS2003NetworkConfigurationWrapper
}
