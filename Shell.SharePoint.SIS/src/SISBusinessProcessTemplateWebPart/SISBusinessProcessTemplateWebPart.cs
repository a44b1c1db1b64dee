/*
 * Decides on each render whether the business process template part shows, is hidden or removes
 * itself, based on the business process taxonomy column of the current site. When the column is
 * missing, or has no default, the part loses its chrome, is minimized and logs the reason. When
 * the column has a default, the part loads a user control and exposes the default term's label in
 * a public field. When a web property marks the defaults as already saved, the part deletes itself
 * from the page and redirects to the web's URL.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using SAEFLog = Shell.SharePoint.SAEF.Log;
using Microsoft.SharePoint.Taxonomy;



namespace Shell.SharePoint.SIS.SISBusinessProcessTemplateWebPart
{
    [ToolboxItemAttribute(false)]
    public class SISBusinessProcessTemplateWebPart : WebPart
    {
        #region Private Fields

        /// <summary>
        /// This control path is loaded only in the branch where the column has a default and the
        /// saved-defaults property is absent.
        /// </summary>
        private const string _ascxPath = @"~/_CONTROLTEMPLATES/Shell.SharePoint.SIS/SISBusinessProcessTemplateWebPart/SISBusinessProcessTemplateWebPartUserControl.ascx";
        private const string _businessProcessColumnName = "Shell_x0020_SharePoint_x0020_SAEF_x0020_BusinessProcess";

        /// <summary>
        /// Holds the label of the column's default term; it is set just before the user control is
        /// loaded and added, and stays null in every other branch.
        /// </summary>
        public string businessProcessTermSetName;

        #endregion

        #region Life Cycle Methods

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            SPSite site = SPContext.Current.Site;

            // The opened web is disposed by the using block; the context web is used separately
            // below for unsafe updates and the redirect.
            using (SPWeb web = site.OpenWeb())
            {
                SPFieldCollection fields = web.Fields;

                if (fields.ContainsField(_businessProcessColumnName))
                {
                    // A property with this key, whatever its value, marks the defaults as saved;
                    // only its absence lets the part render content.
                    if (web.GetProperty("BusinessProcessDefaultValuesSaved") == null)
                    {
                        TaxonomyField businessProcessField = (TaxonomyField)fields.GetFieldByInternalName(_businessProcessColumnName);

                        // With no default on the column there is no term to show, so the part
                        // collapses and logs at information level instead.
                        if (!string.IsNullOrEmpty(businessProcessField.DefaultValue))
                        {
                            this.ChromeType = PartChromeType.BorderOnly;
                            this.ChromeState = System.Web.UI.WebControls.WebParts.PartChromeState.Normal;

                            // GetFieldValue parses the stored default string into a taxonomy
                            // value, whose Label is the term's display text.
                            TaxonomyFieldValue taxonomyValue = (TaxonomyFieldValue)businessProcessField.GetFieldValue(businessProcessField.DefaultValue);
                            
                            this.businessProcessTermSetName = taxonomyValue.Label;

                            Control businessProcessTemplateWebPartUserControl = Page.LoadControl(_ascxPath);
                            Controls.Add(businessProcessTemplateWebPartUserControl);
                        }
                        else
                        {
                            this.ChromeType = PartChromeType.None;
                            this.ChromeState = System.Web.UI.WebControls.WebParts.PartChromeState.Minimized;
                            
                            /* Log an information message */
                            SAEFLog.LogToOperations(
                                SISUtility.LogSiteCollection,
                                String.Format(
                                    "No default value is selected for the business process site column on site '{0}', business process template web part is not shown on the homepage. ",
                                    web.Url
                                ),
                                20111,                                
                                Microsoft.SharePoint.Administration.EventSeverity.Information,
                                SAEFLog.BuildCategory("SAEF")
                            );
                        }
                    }
                    else
                    {
                        // Unsafe updates are enabled on both the context web and the opened web
                        // because deleting the part writes from within the request; both are then
                        // set to false, not to their earlier values.
                        SPContext.Current.Web.AllowUnsafeUpdates = true;
                        web.AllowUnsafeUpdates = true;

                        WebPartManager manager = WebPartManager;

                        //Remove the control from the collection of controls.
                        manager.DeleteWebPart(this);
                        web.AllowUnsafeUpdates = false;
                        SPContext.Current.Web.AllowUnsafeUpdates = false;

                        //Redirect to the home page and finally update the request context.  This is very important!
                        SPUtility.Redirect(SPContext.Current.Web.Url, SPRedirectFlags.Default, System.Web.HttpContext.Current);
                        
                        /* Log a verbose message */
                        SAEFLog.LogToOperations(
                            SISUtility.LogSiteCollection,
                            String.Format(
                                "Default values for business process specific site attributes have already been selected on site '{0}', business process template web part is not shown on the homepage. ",
                                web.Url
                            ),
                            20112,                            
                            Microsoft.SharePoint.Administration.EventSeverity.Verbose,
                            SAEFLog.BuildCategory("SAEF")
                        );
                    }
                }
                else
                {
                    // A missing column is handled the same way as a missing default: no chrome,
                    // minimized, and logged with its own event id.
                    this.ChromeType = PartChromeType.None;
                    this.ChromeState = System.Web.UI.WebControls.WebParts.PartChromeState.Minimized;

                    /* Log an information message */
                    SAEFLog.LogToOperations(
                        SISUtility.LogSiteCollection,
                        String.Format(
                            "No business process site column exists on site '{0}', business process template web part is not shown on the homepage. ",
                            web.Url
                        ),
                        20110,                        
                        Microsoft.SharePoint.Administration.EventSeverity.Information,
                        SAEFLog.BuildCategory("SAEF")
                    );
                }
            }
        }

        #endregion
    }
}
