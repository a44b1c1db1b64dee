/*
 * Supplies the SPS2007 versions of two feature lookups for the SPSFeatureManager base: reading all
 * features for an LCID and fetching one feature's list template. Both go through the remote
 * service of the manager passed to the constructor. The template manager converts the service's
 * RSListTemplate into a ListTemplate. Failures are logged with their inputs and rethrown
 * unchanged.
 */
using System;
using System.Collections.Generic;

using Talnelio.Common;
using Talnelio.Common.SPS2007Handler;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// Reads feature data through the SPS2007 remote service. It assumes Manager is a manager over
    /// the remote service (SPSRemoteServiceContentsManager) and TemplateManager is an
    /// SPS2007TemplateManager; otherwise the casts throw InvalidCastException.
    /// </summary>
    class SPS2007FeatureManager : SPSFeatureManager
    {
        public SPS2007FeatureManager(SPSContentsManager manager) : base(manager){}

        protected override List<RSFeature> GetFeatures(uint lcid)
        {
            try
            {
                return ((SPSRemoteServiceContentsManager)Manager).RemoteService.GetFeatures(lcid);
            }
            catch (Exception ex)
            {
                // The exception is passed to the log, and the bare throw keeps its original stack
                // trace for the caller.
                LogWriteLine("Failed reading features. LCID = '{0}'.", lcid, ex);
                throw;
            }
        }

        protected override ListTemplate GetFeatureListTemplate(Guid featId, string listName, int serverTemplate, uint lcid)
        {
            ListTemplate tPLate;
            try
            {
                RSListTemplate RSlPlate = ((SPSRemoteServiceContentsManager)Manager).RemoteService.GetFeatureListTemplate(featId, listName, serverTemplate, lcid);
                // The conversion sits inside the try, so a conversion failure is logged the same
                // way as a service failure.
                tPLate = ((SPS2007TemplateManager) Manager.TemplateManager).ConvertRSListTemplateToListTemplate(RSlPlate);
            }
            catch(Exception)
            {
                Log.WriteLine(LogLevel.Error, "Failed to retrieve the feature list template (FeatureId = '{0}', ListTemplate = '{1}', ServerTemplate = '{2}').",
                                              featId, listName, serverTemplate);
                throw;
            }

            return tPLate;
        }
    }
}
