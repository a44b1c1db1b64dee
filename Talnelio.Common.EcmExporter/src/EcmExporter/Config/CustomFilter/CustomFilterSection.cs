/*
 * Exposes a configuration section whose "properties" element is read as a collection of filter
 * property entries declared with <property> tags.
 */
using System.Configuration;

namespace Talnelio.Common.EcmExporter.Config.CustomFilter
{
       public class CustomFilterSection : ConfigurationSection
       {
           [ConfigurationProperty("properties")]
           public FilterPropertyElementCollection FilterProperties
           {
               get { return (FilterPropertyElementCollection)this["properties"]; }
               set { this["properties"] = value; }
           }
       }
}
