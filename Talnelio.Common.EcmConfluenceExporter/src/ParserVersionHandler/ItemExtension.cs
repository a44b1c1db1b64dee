/*
 * Extension methods on Item that read Confluence values from the item's Href and properties. Each
 * one catches any exception, logs it under LogName and returns a fallback instead of throwing:
 * null for the string methods, ItemType.Confluence for ItemType. Callers must therefore handle
 * those fallbacks.
 */
using System;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;

namespace Talnelio.Common.EcmConfluenceExporter.ParserVersionHandler
{
    public static class ItemExtension
    {
        #region Private Members
        private const string LogName = "Item Extension";
        #endregion

        #region Methods

        /// <summary>
        /// Retrieves client's base url
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static string BaseUrl(this Item item, string hostName = "")
        {
            try
            {
                Uri uri = new Uri(item.Href);
                // An empty or null hostName keeps the Href's own host; a given one replaces only
                // the host, while the scheme and port still come from the Href.
                if(String.IsNullOrEmpty(hostName))
                {
                    hostName = uri.Host;
                }
                // The port is always written: an https Href without an explicit port has Uri.Port
                // 443, so the result ends in ":443".
                return $"{uri.Scheme}://{hostName}:{uri.Port}";
            }
            catch (Exception exception)
            {
                // A null or relative Href makes the Uri constructor throw, and the method ends
                // with a null result.
                Log.WriteLine(LogLevel.Err, LogName, "Failed to get base url from itemurl property", exception);
            }
            return null;
        }

        /// <summary>
        /// It gets the Confluence ItemType for the item by parsing items properties.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static Talnelio.Common.EcmConfluenceExporter.EcmConfluenceExporter.ItemType ItemType(this Item item)
        {
            try
            {
                // A null property value, or one of an unrelated type, makes this unboxing cast
                // throw, and the method falls back to ItemType.Confluence.
                return (Talnelio.Common.EcmConfluenceExporter.EcmConfluenceExporter.ItemType)item.GetPropertyValue(ConfluenceProperties.ItemTypeProperty);
            }
            catch (Exception exception)
            {
                Log.WriteLine(LogLevel.Err, LogName, "Failed to get itemtype value from itemtype property", exception);
            }
            return Talnelio.Common.EcmConfluenceExporter.EcmConfluenceExporter.ItemType.Confluence;
        }

        /// <summary>
        /// Retrieves item's space key
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static string Spacekey(this Item item)
        {
            try
            {
                // When the space key property is null, ToString throws, and the method logs and
                // returns null.
                return item.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty).ToString();
            }
            catch (Exception exception)
            {
                Log.WriteLine(LogLevel.Err, LogName, "Failed to get space key value from itemurl property", exception);
            }
            return null;

        }

        /// <summary>
        /// Retrieves item's title
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static string Title(this Item item)
        {
            try
            {
                // Same pattern as Spacekey: a null title property gives a null result after
                // logging.
                return item.GetPropertyValue(ConfluenceProperties.TitleProperty).ToString();
            }
            catch (Exception exception)
            {
                Log.WriteLine(LogLevel.Err, LogName, "Failed to get title key value from title property", exception);
            }
            return null;
        }
        #endregion
    }
}
