// Stand-in for Shell.SharePoint.SAEF's configuration store: settings objects are kept as XML in the
// properties of the scope they belong to (web, root web, web application or farm); a read, and the check
// that one exists, find them there or in a wider scope.
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using Microsoft.SharePoint;

namespace Shell.SharePoint.SAEF
{
    public enum ConfigurationScope
    {
        Farm,
        WebApplication,
        SiteCollection,
        Site,
        RootWeb,
        Web
    }

    /// <summary>A settings object stored under a key in one scope.</summary>
    public abstract class BaseConfiguration
    {
        public string Key { get; set; }
        public ConfigurationScope Scope { get; set; }
    }

    /// <summary>Which template (and version of it) a site was made from.</summary>
    public class WebTemplateSettings : BaseConfiguration
    {
        public string FeatureId { get; set; }
        public string TemplateName { get; set; }
        public string TemplateVersion { get; set; }
    }

    public interface IConfigurationManager
    {
        SPWeb Web { get; set; }
        bool ContainsConfiguration(string key, ConfigurationScope scope);
        T GetConfiguration<T>(string key, ConfigurationScope scope) where T : BaseConfiguration;
        void StoreConfiguration(BaseConfiguration configuration);
    }

    public class ConfigurationManager : IConfigurationManager
    {
        private SPWeb _web;

        /// <summary>The web the scopes are taken from; the current request's web when not set.</summary>
        public SPWeb Web
        {
            get { return _web ?? (SPContext.Current == null ? null : SPContext.Current.Web); }
            set { _web = value; }
        }

        public bool ContainsConfiguration(string key, ConfigurationScope scope)
        {
            return Find(key, scope) != null;
        }

        public T GetConfiguration<T>(string key, ConfigurationScope scope) where T : BaseConfiguration
        {
            string xml = Find(key, scope);
            if (xml == null)
                return null;
            using (var reader = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        public void StoreConfiguration(BaseConfiguration configuration)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(configuration.GetType()).Serialize(writer, configuration);
                Store(configuration.Scope)[configuration.Key] = writer.ToString();
            }
            Web.Update();
        }

        /// <summary>The setting's XML at the scope or, where the scope lacks it, at the wider ones: web, site
        /// collection (its root web), web application, farm (the enum runs from the widest to the narrowest).</summary>
        private string Find(string key, ConfigurationScope scope)
        {
            string xml = null;
            for (ConfigurationScope s = scope; xml == null && s >= ConfigurationScope.Farm; s--)
                xml = Store(s)[key] as string;
            return xml;
        }

        /// <summary>The property bag a scope keeps its settings in.</summary>
        private IDictionary Store(ConfigurationScope scope)
        {
            SPWeb web = Web;
            if (web == null)
                throw new InvalidOperationException("No web to read the configuration from.");
            switch (scope)
            {
                case ConfigurationScope.Farm:
                    return web.Site.WebApplication.Farm.Properties;
                case ConfigurationScope.WebApplication:
                    return web.Site.WebApplication.Properties;
                case ConfigurationScope.Web:
                    return web.AllProperties;
                default:
                    return web.Site.RootWeb.AllProperties;
            }
        }
    }
}
