/*
 * Copies property values from a source web part description (TzSPWebPart) onto a target ASP.NET
 * WebPart, with subclasses supplying FixWebPart. Each copy routine first builds a source-to-target
 * name map from the source's Mapping.Properties. It then renames each property through that map
 * and hands the string value to SetWebPartProperty. SetWebPartProperty treats Height and Width as
 * Unit values and otherwise finds a public property by reflection and converts the string to that
 * property's type. The shown subclass calls CopyAllProperties and then FixCommonProperties, so the
 * common properties are written last and win over the bulk copy. Errors are logged per property
 * instead of thrown, so one bad value does not stop the others.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public abstract class BaseWebPartFixer : IFullWebPartFixer
    {
        /// <summary>
        /// Entry point each subclass implements to fill targetWebPart from sourceWebPart, usually
        /// by combining the protected copy helpers below.
        /// </summary>
        public abstract void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart);

        /// <summary>
        /// Properties that FixCommonProperties writes again after the bulk copy, this time passing
        /// each value through hardcoded-string translation first.
        /// </summary>
        private readonly static IList<string> CommonPropertiesToFix = new List<string>
                                                    {
                                                        SharePointWebPart.Properties.AudiencesEnabled,
                                                        SharePointWebPart.Properties.LegacyId,
                                                        SharePointWebPart.Properties.NewLegacyId,
                                                        SharePointWebPart.Properties.Audiences,
                                                        SharePointWebPart.Properties.Description,
                                                        SharePointWebPart.Properties.Title,
                                                        SharePointWebPart.Properties.AllUsersWritePermissions,
                                                        SharePointWebPart.Properties.AllUsersReadPermissions,
                                                    };
        private const string LogFileName = "WebPartFixers";
        /// <summary>
        /// Runs once, before the type is first used, so the separate WebPartFixers log is set up
        /// before any fixer can write the warnings below.
        /// </summary>
        static BaseWebPartFixer()
        {
            Log.SetSeparateLogFile(LogFileName, "WebPartFixers");
        }

        #region BaseWebPartFixer Members

        /// <summary>
        /// Walks the source's own field list rather than the target's properties. Fields named in
        /// propsToIgnore are skipped, and a null list means every field is copied. Example: with a
        /// mapping entry X→Y, source field X is written to target property Y, while an unmapped
        /// field Z is written to Z. A target name with no matching public property is dropped by
        /// SetWebPartProperty without a log entry.
        /// </summary>
        protected void CopyAllProperties(TzSPWebPart sourceWebPart, WebPart targetWebPart, IList<string> propsToIgnore)
        {
            // init transform property names dictionary
            Dictionary<string, string> sourcePropertiesToTarget = new Dictionary<string, string>();
            if (sourceWebPart.Mapping != null)
            {
                if (sourceWebPart.Mapping.Properties != null)
                {
                    PropertyEntry[] properties = sourceWebPart.Mapping.Properties;
                    for (int propertyIndex = 0; propertyIndex < properties.Length; propertyIndex++)
                    {
                        PropertyEntry oneProperty = properties[propertyIndex];
                        // The indexer assignment lets a later entry with the same SourceProperty
                        // replace an earlier one instead of throwing on the duplicate key.
                        sourcePropertiesToTarget[oneProperty.SourceProperty] = oneProperty.TargetProperty;
                    }
                }
            }

            // copy properties from source to target
            foreach (string propertyName in sourceWebPart.Fields)
            {
                // Uses the default string equality, so an ignore entry only matches a field whose
                // name has the same case.
                if (propsToIgnore == null || propsToIgnore.Contains(propertyName) == false)
                {
                    string value = sourceWebPart.GetPropertyValue(propertyName);
                    string targetName;
                    // map property name
                    if (sourcePropertiesToTarget.TryGetValue(propertyName, out targetName) == false)
                    {
                        targetName = propertyName;
                    }
                    SetWebPartProperty(targetName, value, targetWebPart);
                }
            }
        }

        /// <summary>
        /// The public instance properties of the SharePoint WebPart type, read once per fixer
        /// instance. CopyBaseWebPartProperties walks this list; read-only entries in it are logged
        /// and skipped when set.
        /// </summary>
        private readonly PropertyInfo[] systemWebPartProperties = typeof(Microsoft.SharePoint.WebPartPages.WebPart).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty);
        protected void CopyAllProperties(TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart, null);
        }

        /// <summary>
        /// Copies by the SharePoint WebPart property list instead of the source's fields, reading
        /// each source value under the property's own name. A mapped name is set by a name lookup
        /// on the target's runtime type. An unmapped one is set through the PropertyInfo from the
        /// list, which also logs read-only properties and failed conversions.
        /// </summary>
        protected void CopyBaseWebPartProperties(TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            #region get name mappings

            Dictionary<String, String> innerMappings = new Dictionary<string, string>();

            if (sourceWebPart.Mapping != null && sourceWebPart.Mapping.Properties != null)
            {
                PropertyEntry[] properties = sourceWebPart.Mapping.Properties;

                for (int i = 0; i < properties.Length; i++)
                {
                    PropertyEntry oneRow = properties[i];
                    innerMappings[oneRow.SourceProperty] = oneRow.TargetProperty;
                }
            }

            #endregion

            for (int i = 0; i < systemWebPartProperties.Length; i++)
            {
                PropertyInfo oneProperty = systemWebPartProperties[i];
                string fromSource = sourceWebPart.GetPropertyValue(oneProperty.Name);

                string targetPropertyName;
                if (innerMappings.TryGetValue(oneProperty.Name, out targetPropertyName))
                {
                    SetWebPartProperty(targetPropertyName, fromSource, targetWebPart);
                }
                else
                {
                    SetWebPartProperty(oneProperty, fromSource, targetWebPart);
                }
            }
        } 

        /// <summary>
        /// Writes each common property again, but only when the source has that field and its value
        /// is non-empty. The name is mapped as in the other copy routines. The value is passed
        /// through TryTranslateHardcodedStringPattern, and when no translation is found a warning
        /// naming the page and site is added.
        /// </summary>
        protected void FixCommonProperties(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            #region get name mappings

            Dictionary<string, string> innerMappings = new Dictionary<string, string>();

            if (sourceWebPart.Mapping != null && sourceWebPart.Mapping.Properties != null)
            {
                PropertyEntry[] properties = sourceWebPart.Mapping.Properties;

                for (int i = 0; i < properties.Length; i++)
                {
                    PropertyEntry oneRow = properties[i];
                    innerMappings[oneRow.SourceProperty] = oneRow.TargetProperty;
                }
            }

            #endregion

            // set common properties that possibly were already fixed (overriding possible overriden already property if it were previously modified by mappings
            foreach (string commonProperty in CommonPropertiesToFix)
            {
                try
                {
                    if (sourceWebPart.Fields.Contains(commonProperty))
                    {
                        string value = sourceWebPart.GetPropertyValue(commonProperty);
                        if (string.IsNullOrEmpty(value) == false)
                        {
                            // map property name
                            string targetName;
                            if (innerMappings.TryGetValue(commonProperty, out targetName) == false)
                            {
                                targetName = commonProperty;
                            }
                            // translate typed if possible
                            string translated;
                            // The translated output is set whether or not a translation was found;
                            // a false result only adds the warning below.
                            bool foundTranslation = value.TryTranslateHardcodedStringPattern(out translated);

                            SetWebPartProperty(targetName, translated, targetWebPart);
                            if (foundTranslation == false)
                            {
                                ReportNonResolvedProperty(context, targetWebPart, targetName);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Logged at info level; the loop goes on with the next common property.
                    LogHelper.LogInfo("error fixing property '{0}' in webpart '{1}': '{2}'", new object[] { commonProperty, targetWebPart.Title, e });
                }
            }
        }

        /// <summary>
        /// Hook with an empty default body that subclasses can override for work after the
        /// properties are set.
        /// </summary>
        public virtual void PostFixWebPartProperties(IContext context, TzSPWebPart srcWebPart, WebPart targetWebPart){ }
        #endregion

        #region Protected members

        /// <summary>
        /// Height and Width are matched case-insensitively and parsed with the Unit(string)
        /// constructor, for example "200px". An empty value leaves the size unchanged. Any other
        /// name is looked up as a public property on the target's runtime type. When no such
        /// property exists, nothing is set and nothing is logged.
        /// </summary>
        protected static void SetWebPartProperty(string propertyName, string value, WebPart webPart)
        {
            try
            {
                if (string.Compare(propertyName, SharePointWebPart.Properties.Height, true) == 0)
                {
                    if(!string.IsNullOrEmpty(value))
                        webPart.Height = new Unit(value);
                    return;
                }
                else if (string.Compare(propertyName, SharePointWebPart.Properties.Width, true) == 0)
                {
                    if (!string.IsNullOrEmpty(value))
                        webPart.Width = new Unit(value);
                    return;
                }

                // GetProperty without binding flags matches public properties only, and the name
                // must match in case.
                PropertyInfo targetProperty = webPart.GetType().GetProperty(propertyName);

                if (targetProperty != null)
                {
                    SetWebPartProperty(targetProperty, value, webPart);
                }
            }
            catch (TargetInvocationException e)
            {
                // Reflection wraps exceptions thrown by a property setter, so the inner exception
                // is logged because it holds the real cause.
                LogHelper.LogInfo("Error setting property '{1}' on web part '{0}' to value '{2}' with error {3}", new object[] { webPart.Title, propertyName, value, e.InnerException });
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Error setting property '{1}' on web part '{0}' to value '{2}' with error {3}", new object[] { webPart.Title, propertyName, value, e });
            }
        }

        /// <summary>
        /// Does the type conversion for both copy paths. A read-only property is logged and left
        /// alone. Otherwise Utils.TryConvertStringToPropertyTypeValue fills typedValue through its
        /// ref argument, and the value is assigned only when that call reports success.
        /// </summary>
        private static void SetWebPartProperty(PropertyInfo oneProperty, string value, WebPart webPart)
        {
            object typedValue = null;
            try
            {
                // Skip read only properties
                if (oneProperty.CanWrite == false)
                {
                    LogHelper.LogInfo("Property '{0}' of webpart '{1}' is read-only, can't set", new object[] { oneProperty.Name, webPart.Title });
                    return;
                }

                // try to convert to target type
                if (Utils.TryConvertStringToPropertyTypeValue(oneProperty, value, ref typedValue))
                {
                    oneProperty.SetValue(webPart, typedValue, null);
                }
                else
                {
                    LogHelper.LogInfo("Property '{0}' of type '{1}' of webpart '{2}' was NOT copied: type translation failed", new object[] { oneProperty.Name, oneProperty.PropertyType, webPart.Title });
                }
            }
            catch (TargetInvocationException e)
            {
                LogHelper.LogInfo("Error setting property '{1}' on web part '{0}' to value '{2}' with error {3}", new object[] { webPart.Title, oneProperty.Name, value, e.InnerException });
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("Error setting property '{1}' on web part '{0}' to value '{2}' with error {3}", new object[] { webPart.Title, oneProperty.Name, value, e });
            }
        }


        /// <summary>
        /// Warns only when the context is a PageContext, because the message needs the page and web
        /// URLs. Any other context produces no output.
        /// </summary>
        protected static void ReportNonResolvedProperty(IContext context, WebPart webPart, string propertyName)
        {
            if (context is PageContext)
            {
                PageContext pageContext = context as PageContext;
                Log.WriteLine(LogLevel.Warning, "WebPartFixers", "Property {0} of webpart {1} has hardcoded text with undefined translation target.Pleased translate it manually Page: {2}, Site: {3}", propertyName, webPart.Title, pageContext.Page.Url, pageContext.Web.Url);
            }
        }

        /// <summary>
        /// Same as ReportNonResolvedProperty, but names a text field inside the property so a
        /// compound property can be reported field by field.
        /// </summary>
        protected static void ReportNonResolvedSubProperty(IContext context, WebPart webPart, string propertyName, string subPropertyName)
        {
            if (context is PageContext)
            {
                PageContext pageContext = context as PageContext;
                Log.WriteLine(LogLevel.Warning, "WebPartFixers", "Text field {0} of property {1} of webpart {2} has hardcoded text with undefined translation target.Pleased translate it manually Page: {3}, Site: {4}", subPropertyName, propertyName, webPart.Title, pageContext.Page.Url, pageContext.Web.Url);
            }
        }
        #endregion

        #region External WebPart Framework

        /// <summary>
        /// Defaults to false; a subclass overrides it to declare that it needs an HTTP context.
        /// </summary>
        public virtual bool RequiresHttpContext
        {
            get { return false; }
        }
          
        /// <summary>
        /// Defaults to false; a subclass overrides it to declare that it needs browser information.
        /// </summary>
        public virtual bool RequiresBrowserInformation
        {
            get { return false; }
        }

        #endregion
    }
}
