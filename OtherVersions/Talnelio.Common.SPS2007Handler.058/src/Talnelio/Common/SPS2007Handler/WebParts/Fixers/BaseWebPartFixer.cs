/*
 * Gives web part fixers shared helpers that carry property values from a migrated source web part
 * onto a target WebPart. Each copy helper first builds a source-to-target name map from the
 * source's Mapping, using the source name when no mapping exists. It then writes values through
 * SetWebPartProperty, which special-cases Height and Width and otherwise uses reflection and
 * SetProperty to convert the string to the property's type. FixCommonProperties also passes a
 * fixed set of link-like properties through URL resolution and reports unresolved ones under a
 * separate log name, set up by the static constructor. Errors while setting a property are logged
 * rather than thrown, so one bad value does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Talnelio.Common;
using Talnelio.Common.SPS2019RhSvcInt.WebPartFixers;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    /// <summary>
    /// Base abstract class for any Web Part Fixers.
    /// </summary>
    public abstract class BaseWebPartFixer : IFullWebPartFixer
    {
        /// <summary>
        /// Public instance properties of the SharePoint WebPart base type, read once per fixer
        /// instance; CopyBaseWebPartProperties walks these rather than the source's own field list,
        /// so it covers only base-class properties.
        /// </summary>
        private readonly PropertyInfo[] _allBaseProps = typeof(Microsoft.SharePoint.WebPartPages.WebPart).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty);
        /// <summary>
        /// Property names whose values FixCommonProperties treats as URLs; a name absent from the
        /// source's Fields is skipped.
        /// </summary>
        private static readonly IList<string> CommonProperties;
        private const string LogName = "WebPartFixers";
        static BaseWebPartFixer()
        {
            CommonProperties = new List<string>()
            {
            "ContentLink",
            "ContentLinkUrl",
            "IFrameSource",
            "HeaderImageLink",
            "CalendarUrl",
                "CalendarSource",
                "HeaderLinkUrl",
            "WebPartWorkflowSetting"
            };
            // Registers LogName with its own log file; the ReportNonResolved methods write their
            // warnings under this name.
            Log.SetSeparateLogFile(LogName, LogName);
        }
        /// <summary>
        /// Each concrete fixer implements this to move one source web part's settings onto the
        /// target, using the protected helpers below.
        /// </summary>
        public abstract void FixWebPart(
            IContext context,
            TzSPWebPart sourceWebPart,
            WebPart targetWebPart
        );

        /// <summary>
        /// Just copy all properties from old web part to new, essentially mapped in MappingXml Element
        /// </summary>
        /// <param name="sourceWebPart"><see cref="TzSPWebPart"/> source to copy from</param>
        /// <param name="targetWebPart"><see cref="WebPart"/> target to copy to</param>
        protected void CopyAllProperties(TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart, null);
        }

        /// <summary>
        /// Just copy all properties from old web part to new, essentially mapped in MappingXml Element
        /// </summary>
        /// <param name="sourceWebPart"><see cref="TzSPWebPart"/> source to copy from</param>
        /// <param name="targetWebPart"><see cref="WebPart"/> target to copy to</param>
        /// <param name="propsToIgnore">Source property names that are not copied</param>
        protected void CopyAllProperties(TzSPWebPart sourceWebPart, WebPart targetWebPart, IList<string> propsToIgnore)
        {
            // The indexer overwrites duplicates, so if Mapping lists the same source property
            // twice, the last target name wins.
            var propertyMappings = new Dictionary<string, string>();
            if (sourceWebPart.Mapping != null && sourceWebPart.Mapping.Properties != null)
            {
                foreach (var property in sourceWebPart.Mapping.Properties)
                {
                    propertyMappings[property.SourceProperty] = property.TargetProperty;
                }
            }
            // Every source field is copied, mapped or not; for example, a field Title with no
            // mapping entry is written to the target's Title.
            foreach (var sourceProperty in sourceWebPart.Fields)
            {
                // Ignored names are matched against the source name before mapping, using the
                // list's default case-sensitive equality.
                if (propsToIgnore != null && propsToIgnore.Contains(sourceProperty))
                    continue;
                var sourceValue = sourceWebPart.GetPropertyValue(sourceProperty);
                string destinationProperty;
                if (!propertyMappings.TryGetValue(sourceProperty, out destinationProperty))
                    destinationProperty = sourceProperty;

                // A target property that does not exist is skipped without any log entry by
                // SetWebPartProperty.
                SetWebPartProperty(destinationProperty, sourceValue, targetWebPart);
            }
        }

        /// <summary>
        /// Copies the base WebPart properties, reading each from the source by its base-type name
        /// even if the source has no such field.
        /// </summary>
        protected void CopyBaseWebPartProperties(TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            var propertyMappings = new Dictionary<string, string>();
            if (sourceWebPart.Mapping != null && sourceWebPart.Mapping.Properties != null)
            {
                foreach (var property in sourceWebPart.Mapping.Properties)
                {
                    propertyMappings[property.SourceProperty] = property.TargetProperty;
                }
            }
            foreach (var sourceProperty in _allBaseProps)
            {
                var sourceValue = sourceWebPart.GetPropertyValue(sourceProperty.Name);
                string destinationProperty;
                // A mapped name goes through name-based lookup, while an unmapped one reuses the
                // base-type PropertyInfo directly, bypassing the Height/Width handling; if the
                // target is not of that base type, SetValue throws and SetProperty logs it.
                if (propertyMappings.TryGetValue(sourceProperty.Name, out destinationProperty))
                   SetWebPartProperty(destinationProperty, sourceValue, targetWebPart);
                else
                    SetProperty(sourceProperty, sourceValue, targetWebPart);
            }
        }

        protected void FixCommonProperties(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            var propertyMappings = new Dictionary<string, string>();
            if (sourceWebPart.Mapping != null && sourceWebPart.Mapping.Properties != null)
            {
                foreach (var property in sourceWebPart.Mapping.Properties)
                {
                    propertyMappings[property.SourceProperty] = property.TargetProperty;
                }
            }
            // Each property has its own try block, so a failure is logged and the loop moves on to
            // the next name.
            foreach (var sourceProperty in CommonProperties)
            {
                try
                {
                    if (!sourceWebPart.Fields.Contains(sourceProperty))
                        continue;
                    var sourceValue = sourceWebPart.GetPropertyValue(sourceProperty);
                    // Empty values are skipped, so the target keeps whatever value it already has.
                    if (string.IsNullOrEmpty(sourceValue))
                        continue;
                    string destinationProperty;
                    if (!propertyMappings.TryGetValue(sourceProperty, out destinationProperty))
                        destinationProperty = sourceProperty;

                    // The out value is written whatever the result; a false result only adds a
                    // warning naming the target property.
                    var resolved = WebPartHelper.TryResolveDecodedUrl(sourceValue, MigratesSourcePropsFixMigrationHelper.MigratesSourcePropsFix, out string fixedValue);
                    SetWebPartProperty(destinationProperty, fixedValue, targetWebPart);
                    if (!resolved)
                        ReportNonResolvedProperty(context, targetWebPart, destinationProperty);
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo("Error while fixing common property {0} of {1}. Err: {2}", new object[] { sourceProperty, targetWebPart.Title, ex });
                }
            }
        }

        /// <summary>
        /// Empty by default; derived fixers may override it.
        /// </summary>
        public virtual void PostFixWebPartProperties(IContext context, TzSPWebPart srcWebPart, WebPart targetWebPart)
        {
          
        }

        /// <summary>
        /// Set the specified web part property to a certain value
        /// </summary>
        /// <param name="propertyName">Property name on Web Part to set</param>
        /// <param name="value">The value to set</param>
        /// <param name="webPart">Web Part to receive the property</param>
        protected static void SetWebPartProperty(string propertyName, string value, WebPart webPart)
        {
            try
            {
                // Height and Width are matched case-insensitively and parsed as Unit, e.g. "200px"
                // becomes 200 pixels; an empty value leaves the size unchanged and returns without
                // the reflection path.
                if (string.Compare(propertyName, Consts.PropertyNames.Height, true) == 0)
                {
                    if (!string.IsNullOrEmpty(value))
                        webPart.Height = new Unit(value);
                    return;
                }
                if (string.Compare(propertyName, Consts.PropertyNames.Width, true) == 0)
                {

                    if (!string.IsNullOrEmpty(value))
                        webPart.Width = new Unit(value);
                    return;
                }
                // Lookup is on the target's runtime type by exact, case-sensitive name; an unknown
                // name sets and logs nothing.
                var targetProperty = webPart.GetType().GetProperty(propertyName);
                if (targetProperty != null)
                    SetProperty(targetProperty, value, webPart);
            }
            catch (TargetInvocationException err)
            {
                // Reflection wraps exceptions thrown inside the setter, so the inner exception is
                // logged to show the setter's own error.
                LogHelper.LogInfo("Error while setting webpart {0}, prop: {1} value: {2} : {3}", new object[] { webPart.Title, propertyName, value,
                    err.InnerException });
            }
            catch (Exception err)
            {
                LogHelper.LogInfo("Error while setting webpart {0}, prop: {1} value: {2} : {3}", new object[] { webPart.Title, propertyName, value, err });
            }
        }

        /// <summary>
        /// Set the specified web part property to a certain value
        /// </summary>
        /// <param name="targetProperty">Property on Web Part to set</param>
        /// <param name="value">The value to set</param>
        /// <param name="webPart">Web Part to receive the property</param>
        private static void SetProperty(PropertyInfo targetProperty, string value, WebPart webPart)
        {
            object outValue = null;
            try
            {
                if (!targetProperty.CanWrite)
                {
                    LogHelper.LogInfo("Skipping Base Property: [{0}] : It has no Setter defined, on webpart [{1}]", new object[] { targetProperty.Name,
                        webPart.Title });
                    return ;
                }
                // Conversion is done by Utils; when it reports failure nothing is set and the type
                // mismatch is only logged.
                if (Utils.TryConvertStringToPropertyTypeValue(targetProperty, value, ref outValue))
                {
                    targetProperty.SetValue(webPart, outValue, null);
                    return ;
                }
                LogHelper.LogInfo("Cannot set property : {0} because value should be type : {1} webpart: {2}", new object[] { targetProperty.Name, targetProperty.PropertyType, webPart.Title });
            }
            catch (TargetInvocationException err)
            {
                LogHelper.LogInfo("Error while setting webpart {0}, prop: {1} value: {2} : {3}", new object[] { webPart.Title, targetProperty.Name, value,
                    err.InnerException });
            }
            catch (Exception err)
            {
                LogHelper.LogInfo("Error while setting webpart {0}, prop: {1} value: {2} : {3}", new object[] { webPart.Title, targetProperty.Name, value, err });
            }
            
        }

        /// <summary>
        /// Only a PageContext supplies the page and web URLs the warning needs, so any other
        /// context produces no warning.
        /// </summary>
        protected static void ReportNonResolvedProperty(IContext context, WebPart webPart, string propertyName)
        {
            var webContext = context as PageContext;
            if (webContext == null)
                return;
            Log.WriteLine(LogLevel.Warning, LogName, "Web Part's [{0}] property [{1}] could not be transistioned properly (its a non transitioned site reference). Page URL ({2}) Web Url ({3})",
                new object[] { propertyName, webPart.Title, webContext.Page.Url, webContext.Web.Url });
        }

        /// <summary>
        /// Same PageContext rule as ReportNonResolvedProperty, for a value nested inside another
        /// property.
        /// </summary>
        protected static void ReportNonResolvedSubProperty(IContext context, WebPart webPart, string propertyName, string subPropertyName)
        {
            var webContext = context as PageContext;
            if (webContext == null)
                return;
            Log.WriteLine(LogLevel.Warning, LogName, "Web Part [{0}]'s property [{1}] which conatins a sub property [{1}] ({3}) could not be transistioned properly, Because it has a non transitioned site reference). Page URL ({4}) Web Url ({3})",
                new object[] { subPropertyName, propertyName, webPart.Title, webContext.Page.Url, webContext.Web.Url });
        }

        /// <summary>
        /// Both flags are false in this base; derived fixers can override them.
        /// </summary>
        public virtual bool RequiresHttpContext => false;

        public virtual bool RequiresBrowserInformation => false;
    }
}
