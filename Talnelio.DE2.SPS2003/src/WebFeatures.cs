/*
 * Maps a web feature id to the lists that must exist before that feature is activated; only the
 * wiki home page feature has an entry. For it the method returns two descriptions, and
 * WebFeatureDescription just pairs a list title with a relative URL.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.DE2.SPS2003
{
    public static class WebFeatures
    {
        /// <summary>
        /// Return list of file to create as a requirment for the feature activation
        /// </summary>
        /// <param name="webFeatureId"></param>
        /// <returns></returns>
        public static List<WebFeatureDescription> GetAutoCreatedList(Guid webFeatureId)
        {
            if (webFeatureId == Constants.WikiPageHomePageFeatureId)
            {
                // Relative URLs begin with a slash, so Site Pages is paired with /SitePages and
                // Site Assets with /SiteAssets.
                return new List<WebFeatureDescription>() {    new WebFeatureDescription("Site Assets", "/SiteAssets"), 
                                                            new WebFeatureDescription("Site Pages", "/SitePages")};
            }

            // Any other id returns null rather than an empty list, so callers must test for null
            // before iterating.
            return null;
        }
    }
    public class WebFeatureDescription
    {
        public WebFeatureDescription(string title, string relativeUrl)
        {
            Title = title;
            RelativeUrl = relativeUrl;
        }

        public string Title { get; set; }
        public string RelativeUrl { get; set; }
    }
}
