/*
 * Reads WCF client settings from a program's configuration file so a caller can build a channel
 * without hard-coded endpoints. GetAddressConfiguration finds an endpoint address by contract
 * name, and GetBinding builds a NetTcpBinding from a named binding element. Both lookups open the
 * file through ConfigurationUtils, take the system.serviceModel section group, and report every
 * failure as an ApplicationException carrying resource text. GetConfigurationPath gives the
 * running program's own configuration file.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

using Talnelio.Common.SFResources;

namespace Talnelio.Common
{
    public class WCFHelper
    {
        /// <summary>
        /// Contract names are matched exactly against each client endpoint's Contract value by
        /// GetAddressConfiguration.
        /// </summary>
        public const string licensingcontractName = "Talnelio.Common.SPS2007LicenseService.ILicensingService";
        public const string linkresolvercontractName = "Talnelio.Common.SPS2007LinkResolverService.ILinkResolverService";
        public const string adcontractName = "Talnelio.O365ActiveDirectory.ServiceAndDataContract.IO365ActiveDirectoryService";
        /// <summary>
        /// Binding names are matched exactly against the names of configured netTcpBinding elements
        /// by GetBinding.
        /// </summary>
        public const string licensingTcpBindingName = "netTcpBindingLS_SPRemote";
        public const string linkresolverTcpBindingName = "netTcpBindingLR_SPRemote";
        public const string adTcpBindingName = "NetTcp_O365AD";

        /// <summary>
        /// Returns the absolute URI of the first client endpoint whose contract matches exactly and
        /// case-sensitively. Returns an empty string when none matches.
        /// </summary>
        public static string GetAddressConfiguration(string contractName, string applicationExePath)
        {
            // Stays empty unless a matching endpoint yields an absolute URI, so it is also
            // returned empty when every matching endpoint's Address throws.
            string address = string.Empty;
            try
            {
                Configuration configuration = ConfigurationUtils.GetConfigurationFromFile(applicationExePath);

                try
                {
                    ServiceModelSectionGroup sectionGroup = ServiceModelSectionGroup.GetSectionGroup(configuration);
                    // GetSectionGroup gives null when the configuration has no system.serviceModel
                    // group.
                    if (sectionGroup == null)
                        throw new ApplicationException(Text.WCFHelper_ApplicationException_NoServiceModelSection);

                    ClientSection client = sectionGroup.Client;
                    if (client == null)
                        throw new ApplicationException(Text.WCFHelper_ApplicationException_NoClientSection);

                    foreach (ChannelEndpointElement endpoint in client.Endpoints)
                    {
                        if (endpoint.Contract == contractName)
                        {
                            // An endpoint whose Address cannot give an absolute URI is skipped,
                            // and the search goes on to the next match.
                            try
                            {
                                address = endpoint.Address.AbsoluteUri;
                                return address;
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                catch (ConfigurationErrorsException)
                {
                    // This ApplicationException is itself caught by the outer catch (Exception)
                    // below, so the caller sees the NoConfiguration text instead.
                    throw new ApplicationException(Text.WCFHelper_ApplicationException_ConfigurationErrorsException);
                }
            }
            catch (ConfigurationErrorsException ce)
            {
                throw new ApplicationException(Text.WCFHelper_ApplicationException_ConfigurationErrorsException + ce.Message);
            }
            catch (Exception)
            {
                // Every other exception, including the ApplicationExceptions thrown above for
                // missing sections, is replaced here by the NoConfiguration text followed by the
                // path.
                throw new ApplicationException(Text.WCFHelper_ApplicationException_NoConfiguration + applicationExePath);
            }
            return address;
        }
        /// <summary>
        /// Builds a NetTcpBinding from the named netTcpBinding element, matched case-sensitively.
        /// Returns null when no element has that name.
        /// </summary>
        public static Binding GetBinding(string tcpBindingName, string applicationExePath)
        {
            try
            {
                Configuration configuration = ConfigurationUtils.GetConfigurationFromFile(applicationExePath);

                try
                {
                    ServiceModelSectionGroup sectionGroup = ServiceModelSectionGroup.GetSectionGroup(configuration);
                    if (sectionGroup == null)
                        throw new ApplicationException(Text.WCFHelper_ApplicationException_NoServiceModelSection);

                    BindingsSection bindings = sectionGroup.Bindings;
                    if (bindings == null)
                        throw new ApplicationException(Text.WCFHelper_ApplicationException_NoServiceModelSection);

                    try
                    {
                        // The first element whose name matches wins. An exception while
                        // enumerating or applying the element is turned into an
                        // ApplicationException below, which the outermost handler then replaces.
                        foreach (NetTcpBindingElement bindingElement in bindings.NetTcpBinding.ConfiguredBindings)
                        {

                            if (bindingElement.Name == tcpBindingName)
                            {
                                // Starts from a binding with default settings, which
                                // ApplyConfiguration then overwrites with the values set on the
                                // matching element.
                                NetTcpBinding binding = (NetTcpBinding)Activator.CreateInstance(typeof(NetTcpBinding));
                                // The name is set before ApplyConfiguration so the binding carries
                                // the configured name.
                                binding.Name = tcpBindingName;
                                bindingElement.ApplyConfiguration(binding);
                                return binding;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        throw new ApplicationException(Text.WCFHelper_ApplicationException_ConfigurationErrorsException);
                    }

                }
                catch (ConfigurationErrorsException ex)
                {
                    throw new ApplicationException(Text.WCFHelper_ApplicationException_ConfigurationErrorsException + ex.Message);
                }
            }
            catch (Exception)
            {
                // All failures in this method end here, so callers get only the NoConfiguration
                // text and the path, never the inner messages.
                throw new ApplicationException(Text.WCFHelper_ApplicationException_NoConfiguration + applicationExePath);
            }
            // Reached when no configured netTcpBinding element has the given name, including when
            // none are configured.
            return null;
        }

        /// <summary>
        /// The running program's configuration file, which holds the client endpoints and bindings
        /// the methods above read.
        /// </summary>
        public static string GetConfigurationPath()
        {
            return AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
        }
    }
}
