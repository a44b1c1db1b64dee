/*
 * Rebuilds a target web part from a source web part's stored field values, for subclasses that
 * implement FixWebPart using the protected helpers. Each copy helper first turns the source
 * mapping's property pairs into a source-to-target name dictionary. It then passes each source
 * string to SetWebPartProperty, which handles Height and Width as units and otherwise finds the
 * property by reflection, converts the string to its type and sets it. Errors while setting a
 * property are logged rather than thrown, so the remaining properties are still processed. URL
 * values that cannot be resolved are logged as warnings to a separate log, which the static
 * constructor sets up once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public abstract class BaseWebPartFixer : IFullWebPartFixer
    {
        /// <summary>
        /// Fields that FixCommonProperties checks for URL-like values; each one that is present in
        /// the source with a non-empty value is resolved before it is set on the target.
        /// </summary>
        static readonly IList<string> fieldNames = new List<string> {"ControlToHighlight", "HelpUrl", "RequiredClientLibrary"
                , "AccessibilityText", "GhostedTitle", "UpdateBatchFileName", "FirstTabText" ,"SecondTabText"};

        /// <summary>
        /// Runs once before the type is first used, so the separate log named here exists before
        /// the warnings from ReportNonResolvedProperty and ReportNonResolvedSubProperty, which
        /// write under the same name.
        /// </summary>
        static BaseWebPartFixer()
        {
            Log.SetSeparateLogFile(StringResolver.GetString(79839), StringResolver.GetString(79839));
        }

        /// <summary>
        /// Public instance properties of the SharePoint WebPart type, gathered once per fixer
        /// instance and iterated by name in CopyBaseWebPartProperties.
        /// </summary>
        private readonly PropertyInfo[] webPartProperties = typeof(Microsoft.SharePoint.WebPartPages.WebPart).GetProperties(BindingFlags.Instance |
                                                               BindingFlags.Public | BindingFlags.SetProperty);

        /// <summary>
        /// Copies every field the source lists into the target, except names in propsToIgnore (null
        /// ignores none), renaming through the mapping where one exists. Example: with a mapping
        /// Title-&gt;Caption, the source Title value is set on the target's Caption, while an
        /// unmapped Description goes to Description.
        /// </summary>
        protected void CopyAllProperties(TzSPWebPart sourceWebPart, WebPart targetWebPart, IList<string> propsToIgnore)
        {
            // Get mapped properties
            var propertyMappings = new Dictionary<string, string>();
            if (sourceWebPart.Mapping != null)
                if (sourceWebPart.Mapping.Properties != null)
                    for (int j = 0; j < sourceWebPart.Mapping.Properties.Length; j++)
                    {
                        var entry = sourceWebPart.Mapping.Properties[j];
                        // Indexer assignment, so a later entry with the same source name replaces
                        // an earlier one instead of throwing as Add would.
                        propertyMappings[entry.SourceProperty] = entry.TargetProperty;
                    }


            // Get the mapped properties from source WP and set them in target WP
            foreach (string srcPropName in sourceWebPart.Fields)
            {
                // The list's Contains compares by default string equality, so an ignored name must
                // match exactly, including case.
                if (propsToIgnore == null || !propsToIgnore.Contains(srcPropName))
                {
                    string srcPropVal = sourceWebPart.GetPropertyValue(srcPropName);

                    // Dermine if souce property name is mapped and get target property name accordingly
                    string targetPropName;
                    if (!propertyMappings.TryGetValue(srcPropName, out targetPropName))
                    {
                        targetPropName = srcPropName;
                    }

                    // Values stay strings here; SetWebPartProperty converts them to the target
                    // property's type, and a name that matches no target property is skipped
                    // without a log entry.
                    SetWebPartProperty(targetPropName, srcPropVal, targetWebPart);
                }
            }

        }

        /// <summary>
        /// Copies every source field with no exclusions.
        /// </summary>
        protected void CopyAllProperties(TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart, null);
        }

        /// <summary>
        /// Copies standard web-part properties from source web-part to target web-part
        /// </summary>
        /// <param name="sourceWebPart">Source web-part</param>
        /// <param name="targetWebPart">Target web-part</param>
        protected void CopyBaseWebPartProperties(TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            // Get mapped properties
            var propertyMappings = new Dictionary<string, string>();
            if (sourceWebPart.Mapping != null)
                if (sourceWebPart.Mapping.Properties != null)
                    for (int j = 0; j < sourceWebPart.Mapping.Properties.Length; j++)
                    {
                        var entry = sourceWebPart.Mapping.Properties[j];
                        propertyMappings[entry.SourceProperty] = entry.TargetProperty;
                    }

            // Get all WebPart properties by reflection
            foreach (PropertyInfo property in this.webPartProperties)
            {
                // Values are read by each standard WebPart property name, so custom fields the
                // source lists are not copied by this method.
                string srcPropVal = sourceWebPart.GetPropertyValue(property.Name);

                // Dermine if souce property name is mapped and get target property name accordingly
                string targetPropName;
                // Unmapped names go straight to the PropertyInfo overload, bypassing the
                // Height/Width handling; mapped names go through the string overload, which looks
                // the new name up on the target's runtime type.
                if (!propertyMappings.TryGetValue(property.Name, out targetPropName))
                {
                    // if the property is not mapped copy it from source WP to target WP
                    SetWebPartProperty(property, srcPropVal, targetWebPart);
                }
                else
                {
                    SetWebPartProperty(targetPropName, srcPropVal, targetWebPart);
                }
            }
        }

        /// <summary>
        /// Copies common properties from source web-part to target web-part, resolving their links
        /// </summary>
        /// <param name="sourceWebPart">Source web-part</param>
        /// <param name="targetWebPart">Target web-part</param>
        protected void FixCommonProperties(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            // Get mapped properties
            var propertyMappings = new Dictionary<string, string>();
            if (sourceWebPart.Mapping != null)
                if (sourceWebPart.Mapping.Properties != null)
                    for (int j = 0; j < sourceWebPart.Mapping.Properties.Length; j++)
                    {
                        var entry = sourceWebPart.Mapping.Properties[j];
                        propertyMappings[entry.SourceProperty] = entry.TargetProperty;
                    }

            // Only names in fieldNames are examined, each set under its mapped name or its own
            // name.
            foreach (string fieldName in fieldNames)
            {
                // The try is per field, so one failing field is logged with its name and the web
                // part title and the loop continues with the next.
                try
                {
                    if (sourceWebPart.Fields.Contains(fieldName))
                    {
                        string srcPropVal = sourceWebPart.GetPropertyValue(fieldName);

                        // Empty values are skipped, so they neither overwrite the target nor raise
                        // a non-resolved warning.
                        if (string.IsNullOrEmpty(srcPropVal))
                            continue;

                        // Dermine if souce property name is mapped and get target property name accordingly
                        string targetPropName;
                        if (!propertyMappings.TryGetValue(fieldName, out targetPropName))
                        {
                            targetPropName = fieldName;
                        }
                        
                        //here we copy the property to the web part
                        string newValue;
                        // newValue receives the result whether or not resolution succeeds;
                        // converted reports success.
                        bool converted = WebPartUtilities.TryResolveDecodedUrl(srcPropVal, StringResolver.GetString(78881), out newValue);

                        

                        // The value is set even when resolution failed, and the failure is then
                        // reported as a warning as well.
                        SetWebPartProperty(targetPropName, newValue, targetWebPart);
                        if (converted == false)
                        {
                            ReportNonResolvedProperty(context, targetWebPart, targetPropName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog("Error fixing common property {0} of web part {1}: {2}", new object[] { fieldName, targetWebPart.Title, ex });
                }
            }
        }

        /// <summary>
        /// Empty hook that subclasses may override; nothing in this class calls it.
        /// </summary>
        public virtual void PostFixWebPartProperties(IContext context, TzSPWebPart srcWebPart, WebPart targetWebPart)
        {
        }

        /// <summary>
        /// Sets a single propertyName of a web-part with a value, note than non-string 
        /// properties are handled
        /// </summary>
        /// <param name="propertyName">Case senstive propertyName name</param>
        /// <param name="value"></param>
        /// <param name="webPart">Web part to set</param>
        protected static void SetWebPartProperty(string propertyName, string value, WebPart webPart)
        {
            // Height and Width are matched case-insensitively and parsed by Unit's string
            // constructor, e.g. "200px"; an empty value leaves the size unchanged. Any other name
            // is looked up case-sensitively on the target's runtime type, and no match means
            // nothing is set or logged.
            try
            {
                // Handle special string-setter properties
                if (String.Compare(propertyName, "Height", true) == 0)
                {
                    if (!string.IsNullOrEmpty(value))
                        webPart.Height = new Unit(value);
                    return;
                }
                if (String.Compare(propertyName, "Width", true) == 0)
                {
                    if (!string.IsNullOrEmpty(value))
                        webPart.Width = new Unit(value);
                    return;
                }
                // Get the property which is to be set
                PropertyInfo property = webPart.GetType().GetProperty(propertyName);
                if (property != null)
                {
                    SetWebPartProperty(property, value, webPart);
                }
            }
            catch (TargetInvocationException ex)
            {
                // Reflection wraps exceptions thrown by a setter, so the inner exception is logged
                // to show the setter's own error.
                LogHelper.WriteInfoLog("Error setting properties for web part '{0}' of property '{1}', with value '{2}', EXCEPTION: {3}",
                            new object[] {
                            webPart.Title,
                            propertyName,
                            value,
                            ex.InnerException });
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Error setting properties for web part '{0}' of property '{1}', with value '{2}', EXCEPTION: {3}",
                            new object[] {
                            webPart.Title,
                            propertyName,
                            value,
                            ex });
            }
        }

        /// <summary>
        /// Read-only properties are logged and skipped. Otherwise
        /// Utils.TryConvertStringToPropertyTypeValue converts the string and the result is
        /// assigned; a failed conversion is logged and leaves the property unchanged.
        /// </summary>
        private static void SetWebPartProperty(PropertyInfo property, string value, WebPart webPart)
        {
            object convertedValue = null;

            try
            {
                if (!property.CanWrite)
                {
                    LogHelper.WriteInfoLog("Unable to set property '{0}' for web part '{1}', the property is read-only.", new object[] { property.Name, webPart.Title });
                    return;
                }
                
                // Convert value to property type
                if (Utils.TryConvertStringToPropertyTypeValue(property, value, ref convertedValue))
                {
                    //Set final value
                    property.SetValue(webPart, convertedValue, null);
                }
                else
                {
                    LogHelper.WriteInfoLog("Unable to set property '{0}' to target type '{1}' for web part {2}", new object[] { property.Name, property.PropertyType, webPart.Title });
                }
            }
            catch (TargetInvocationException ex)
            {
                LogHelper.WriteInfoLog("Error setting properties for web part '{0}' of property '{1}', with value '{2}', EXCEPTION: {3}",
                            new object[] {
                            webPart.Title,
                            property.Name,
                            value,
                            ex.InnerException });
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Error setting properties for web part '{0}' of property '{1}', with value '{2}', EXCEPTION: {3}",
                            new object[] {
                            webPart.Title,
                            property.Name,
                            value,
                            ex });
            }
        }

        protected static void ReportNonResolvedProperty(IContext context, WebPart webPart, string propertyName)
        {
            // Only a PageContext supplies the page and web URLs for the message; any other context
            // returns without logging.
            var pc = context as PageContext;
            if (pc == null)
            {
                return;
            }
            Log.WriteLine(LogLevel.Warning, StringResolver.GetString(79839), "Non resolved property: {0} of web part: {1} within page: {2}, web: {3}", propertyName, webPart.Title, pc.Page.Url, pc.Web.Url);
        }

        /// <summary>
        /// Same as ReportNonResolvedProperty, but the message also names the nested sub-property.
        /// </summary>
        protected static void ReportNonResolvedSubProperty(IContext context, WebPart webPart, string propertyName, string subPropertyName)
        {
            var pc = context as PageContext;
            if (pc == null)
            {
                return;
            }
            Log.WriteLine(LogLevel.Warning, StringResolver.GetString(79839), "Non resolved sub-property: {0} of property: {1} of web part: {2} within page: {3}, web: {4}", subPropertyName, propertyName, webPart.Title, pc.Page.Url, pc.Web.Url);
        }

        /// <summary>
        /// Both capability flags are false by default; subclasses may override them.
        /// </summary>
        public virtual bool RequiresHttpContext
        {
            get
            {
                return false;
            }
        }

        public virtual bool RequiresBrowserInformation
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Entry point for each concrete fixer; the protected helpers above are meant to be called
        /// from it.
        /// </summary>
        public abstract void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart);
    }
}
