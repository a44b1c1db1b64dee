/*
 * Copies property values from a migrated source web part, which exposes string-valued fields, onto
 * an ASP.NET target WebPart. Each copy routine first builds a source-to-target name map from
 * sourceWebPart.Mapping.Properties, then reads string values, renames them through the map and
 * passes them to SetWebPartProperty. SetWebPartProperty parses Height and Width as Unit values and
 * sets any other property by reflection after converting the string to the property's type. Setter
 * failures are logged rather than thrown, so one bad property does not stop the others.
 * FixCommonProperties also passes values through URL-link resolution and reports unresolved
 * values, but only when the context is a PageContext.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.UI.WebControls.WebParts;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public abstract class BaseWebPartFixer : IFullWebPartFixer
    {
        /// <summary>
        /// Names that FixCommonProperties tries in this order; a name is skipped when the source
        /// does not list it in Fields or its value is empty.
        /// </summary>
        private static readonly IList<string> CmProperties = new List<string>
                                                                {
                                                                    "Title",
                                                                    "CacheXslTimeOut",
                                                                    "AllowHide",
                                                                    "ExportMode",
                                                                    "FrameState",
                                                                    "ChromeState",
                                                                    "ChromeType",
                                                                    "Height"
                                                                };

        /// <summary>
        /// Used both as the separate log file's category and as the category for unresolved-value
        /// reports.
        /// </summary>
        private const string LogCategory = "WebPartFixers";

        /// <summary>
        /// Caller tag passed to every WebPartUtils resolve call, here and in derived fixers.
        /// </summary>
        protected const string LinkResolveCaller = "WebPartFixer";

        /// <summary>
        /// Runs once, before the type is first used, so the separate log file is registered before
        /// any report is written under LogCategory.
        /// </summary>
        static BaseWebPartFixer()
        {
            Log.SetSeparateLogFile(LogCategory, LogCategory);
        }


        public abstract void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart);

        /// <summary>
        /// Copies every source field not named in propsToIgnore, with no link resolution. Example:
        /// with a mapping entry SourceProperty "Foo" and TargetProperty "Bar", field "Foo" is
        /// written to the target's Bar property. Fields the target type lacks are ignored.
        /// </summary>
        protected void CopyAllProperties(TzSPWebPart sourceWebPart, WebPart targetWebPart, IList<string> propsToIgnore)
        {
            PropertyEntry[] allSourceProps;
            PropertyEntry propEntryWanted = null;
            Dictionary<string, string> dictPropMaps = new Dictionary<string, string>();

            if (sourceWebPart.Mapping != null)
            {
                if (sourceWebPart.Mapping.Properties != null)
                {
                    allSourceProps = sourceWebPart.Mapping.Properties;
                    for (int i = 0; i < allSourceProps.Length; i++)
                    {
                        propEntryWanted = allSourceProps[i];
                        // The indexer overwrites, so when two entries share a SourceProperty the
                        // last one wins instead of throwing.
                        dictPropMaps[propEntryWanted.SourceProperty] = propEntryWanted.TargetProperty;
                    }
                }
            }

            foreach (string fieldName in sourceWebPart.Fields)
            {
                // A null list skips nothing. Matching uses the list's own Contains.
                if (propsToIgnore != null && propsToIgnore.Contains(fieldName))
                {
                    // skip this field...
                    continue;
                }

                string fieldValue = sourceWebPart.GetPropertyValue(fieldName);
                string propertyName;
                // Fields with no mapping entry keep their own name.
                if (!dictPropMaps.TryGetValue(fieldName, out propertyName))
                {
                    propertyName = fieldName;
                }

                SetWebPartProperty(propertyName, fieldValue, targetWebPart);
            }
        }

        /// <summary>
        /// Same as the three-argument overload with nothing ignored.
        /// </summary>
        protected void CopyAllProperties(TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart, null);
        }

        /// <summary>
        /// Iterates over the public instance properties of the SharePoint WebPart type, not over
        /// the source's Fields, and reads each one from the source by name. Mapped names go through
        /// the name-based setter, which looks the property up on the target's runtime type.
        /// Unmapped names reuse the PropertyInfo directly, so the target must be an instance of
        /// that SharePoint type; otherwise SetValue throws and the error is logged.
        /// </summary>
        protected void CopyBaseWebPartProperties(TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            PropertyEntry[] allSourceProps;
            PropertyEntry propEntryWanted = null;

            Dictionary<string, string> dictPropMaps = new Dictionary<string, string>();

            if (sourceWebPart.Mapping != null)
            {
                if (sourceWebPart.Mapping.Properties != null)
                {
                    allSourceProps = sourceWebPart.Mapping.Properties;
                    for (int i = 0; i < allSourceProps.Length; i++)
                    {
                        propEntryWanted = allSourceProps[i];
                        dictPropMaps[propEntryWanted.SourceProperty] = propEntryWanted.TargetProperty;
                    }
                }
            }

            // Set the base properties
            PropertyInfo[] basePropertiesToSet = propsToSet;
            for (int i = 0; i < basePropertiesToSet.Length; i++)
            {

                PropertyInfo basePropertyToSet = basePropertiesToSet[i];
                // This value is read for every property, whether or not the source lists it in
                // Fields.
                string value = sourceWebPart.GetPropertyValue(basePropertyToSet.Name);

                string remPropName;
                if (dictPropMaps.TryGetValue(basePropertyToSet.Name, out remPropName))
                {
                    SetWebPartProperty(remPropName, value, targetWebPart);
                }
                else
                {
                    SetWebPartProperty(basePropertyToSet, value, targetWebPart);
                }
            }
        }


        /// <summary>
        /// Only the CmProperties names are handled, and each resolved value overwrites any raw copy
        /// made earlier by CopyAllProperties.
        /// </summary>
        protected void FixCommonProperties(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            PropertyEntry[] allSourceProps;
            PropertyEntry propEntryWanted = null;
            Dictionary<string, string> dictPropMaps = new Dictionary<string, string>();

            if (sourceWebPart.Mapping != null)
            {
                if (sourceWebPart.Mapping.Properties != null)
                {
                    allSourceProps = sourceWebPart.Mapping.Properties;
                    for (int i = 0; i < allSourceProps.Length; i++)
                    {
                        propEntryWanted = allSourceProps[i];
                        dictPropMaps[propEntryWanted.SourceProperty] = propEntryWanted.TargetProperty;
                    }
                }
            }

            foreach (string propNameOriginal in CmProperties)
            {
                try
                {
                    if (!sourceWebPart.Fields.Contains(propNameOriginal))
                    {
                        continue;
                    }

                    string val = sourceWebPart.GetPropertyValue(propNameOriginal);

                    if (string.IsNullOrEmpty(val))
                    {
                        continue;
                    }

                    string remPropName;
                    if (!dictPropMaps.TryGetValue(propNameOriginal, out remPropName))
                    {
                        remPropName = propNameOriginal;
                    }

                    // val is replaced by the resolver's output, and the property is set with that
                    // output even when resolution fails; the failure is then reported separately.
                    bool isResolve = WebPartUtils.TryResolveUrlLink(val, LinkResolveCaller, out val);
                    SetWebPartProperty(remPropName, val, targetWebPart);
                    if (!isResolve)
                    {
                        ReportNonResolvedProperty(context, targetWebPart, remPropName);
                    }
                }
                catch (Exception ex)
                {
                    // Catching per name lets the remaining common properties still be copied.
                    LogHelper.LogMessage(Err.Wp_CommonPropertiesCopyFailure, propNameOriginal, targetWebPart.Title, ex);
                }
            }
        }

        /// <summary>
        /// Hook with no default behavior; derived fixers override it for work done after the main
        /// fix.
        /// </summary>
        public virtual void PostFixWebPartProperties(IContext context, TzSPWebPart srcWebPart, WebPart targetWebPart)
        {
        }

        /// <summary>
        /// Name comparisons for Height and Width ignore case, and those two branches return early
        /// so reflection is never used for them.
        /// </summary>
        protected static void SetWebPartProperty(string propertyName, string value, WebPart webPart)
        {
            try
            {
                if (string.Compare(propertyName, "height", true) == 0)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        // The Unit constructor parses strings such as "200px"; an unparsable
                        // string throws FormatException, which the general catch logs. An empty
                        // value leaves the size unchanged.
                        webPart.Height = new System.Web.UI.WebControls.Unit(value);
                    }
                    return;
                }
                else if (string.Compare(propertyName, "width", true) == 0)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        webPart.Width = new System.Web.UI.WebControls.Unit(value);
                    }
                    return;
                }

                // The lookup is case-sensitive and runs on the runtime type, so properties
                // declared by derived web part classes are found. When no property matches,
                // nothing is set and nothing is logged.
                PropertyInfo propertyInfo = webPart.GetType().GetProperty(propertyName);
                if (propertyInfo != null)
                {
                    SetWebPartProperty(propertyInfo, value, webPart);
                }
            }
            catch (TargetInvocationException ex)
            {
                // The setter's own exception is unwrapped so the log shows the real cause.
                LogHelper.LogMessage(Err.Wp_PropertySetFailure, webPart.Title, propertyName, value, ex.InnerException);
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage(Err.Wp_PropertySetFailure, webPart.Title, propertyName, value, ex);
            }
        }

        /// <summary>
        /// A read-only property only logs a warning, and a value that cannot be converted to the
        /// property type logs an error; in both cases the target is left untouched.
        /// </summary>
        private static void SetWebPartProperty(PropertyInfo propertyInfo, string value, WebPart webPart)
        {
            object val = null;
            try
            {
                if (!propertyInfo.CanWrite)
                {
                    LogHelper.LogMessage(Wrn.Wp_PropertyNotWriteble, propertyInfo.Name, webPart.Title);
                    return;
                }

                if (Utils.TryConvertStringToPropertyTypeValue(propertyInfo, value, out val))
                {
                    propertyInfo.SetValue(webPart, val, null);
                }
                else
                {
                    LogHelper.LogMessage(Err.Wp_PropertySetNotHandleborted, propertyInfo.Name, propertyInfo.PropertyType, webPart.Title);
                }
            }
            catch (TargetInvocationException ex)
            {
                LogHelper.LogMessage(Err.Wp_PropertySetFailure, webPart.Title, propertyInfo.Name, value, ex.InnerException);
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage(Err.Wp_PropertySetFailure, webPart.Title, propertyInfo.Name, value, ex);
            }
        }

        /// <summary>
        /// False by default; fixers that need an HTTP context override it.
        /// </summary>
        public virtual bool RequiresHttpContext
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a flag which indicates if a WebPart Fixer requires browser information 
        /// to render the web part correctly.
        /// </summary>
        public virtual bool RequiresBrowserInformation
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// This is an instance field, so the property list of the SharePoint WebPart type is
        /// fetched again each time a fixer is constructed. CopyBaseWebPartProperties uses it.
        /// </summary>
        private readonly PropertyInfo[] propsToSet = typeof(Microsoft.SharePoint.WebPartPages.WebPart).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty);

        /// <summary>
        /// Logs nothing unless the context is a PageContext, because the message needs the page and
        /// web URLs.
        /// </summary>
        protected static void ReportNonResolvedProperty( IContext context, WebPart webPart, string propertyName)
        {
            PageContext pageContext = context as PageContext;
            
            if (pageContext == null){
                return;
            }

            Log.WriteLine(LogLevel.Normal, LogCategory, Err.Wp_InvalidVariationValue, propertyName, webPart.Title, pageContext.Page.Url, pageContext.Web.Url);
        }

        /// <summary>
        /// Same as ReportNonResolvedProperty, but the message also names the sub-property inside
        /// propertyName.
        /// </summary>
        protected static void ReportNonResolvedSubProperty(IContext context, WebPart webPart, string propertyName, string subPropertyName)
        {
            PageContext pageContext = context as PageContext;
            if (pageContext == null)
            {
                return;
            }

            Log.WriteLine(LogLevel.Normal, LogCategory, Err.Wp_InvalidSubProperyVariationValue, subPropertyName, propertyName, webPart.Title, pageContext.Page.Url, pageContext.Web.Url);
        }
    }
}
