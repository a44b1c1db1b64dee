namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Names of the navigation XML, property-bag keys, URL pieces and log texts of the navigation
    /// migrator.
    /// </summary>
    internal static class TalnelioConstants
    {
        internal const string AddChildrenOfNodeIsNotAllowed = "Adding children of this node is not allowed";
        internal const string CloseCurlyBracket = "}";
        internal const string CurrentKey = "Current key {0}";
        internal const string CurrentNodeNotPortalWebSiteMapNode = "Current node not portal web site map node {0}";
        internal const string DebugQuickLaunchNavigationCreatedComplete = "Debug quick launch navigation created complete {0}";
        internal const string EcmTypeSharePoint = "SharePoint";
        internal const string ErrorDeletingQuickLaunchNodes = "Error deleting quick launch nodes {0}";
        internal const string ErrorFindingSiteMapNode = "Error finding site map node {0}";
        internal const string ErrorGettingRegisteredItem = "Error getting registered item {0}";
        internal const string ErrorNotRegisteredQueryUrl = "Error not registered query url {0}";
        internal const string ErrorNotRegisteredUrl = "Error not registered url {0}";
        internal const string ErrorQueryParameterNotRegistered = "Error query parameter not registered {0}";
        internal const string ErrorReadingChildNode = "Error reading child node {0}";
        internal const string ErrorReadingInheritNavigation = "Error reading inherit navigation {0}";
        internal const string ErrorReadingNodeId = "Error reading node id {0}";
        internal const string ErrorReadingTopNavigationNode = "Error reading top navigation node {0}";
        internal const string ExcludedCurentNavUrls = "__CurrentNavigationExcludes";
        internal const string ExcludedGlobalNavUrls = "__GlobalNavigationExcludes";
        internal const string ExcludingHiddenCurrentNavUrls = "Excluding hidden current nav urls {0}";
        internal const string ExcludingHiddenGlobalNavUrls = "Excluding hidden global nav urls {0}";
        internal const string FailedToResolveUrl = "Failed to resolve url {0}";
        internal const string GettingExcludedCurrentNavUrls = "Getting excluded current nav urls {0}";
        internal const string GettingExcludedCurrentNavUrlsComplete = "Getting excluded current nav urls complete {0}";
        internal const string GettingExcludedGlobalNavUrls = "Getting excluded global nav urls {0}";
        internal const string GettingExcludedGlobalNavUrlsComplete = "Getting excluded global nav urls complete {0}";
        internal const string HttpUrlBeginning = "http://";
        internal const string HttpsUrlBeginning = "https://";
        internal const string IncludePagesSetting = "Include pages setting {0}";
        internal const string IncludeSubSitesSetting = "Include sub sites setting {0}";
        internal const string InheritNavigationSetting = "Inherit navigation setting {0}";
        internal const string IsParentDeploySourceNullSetting = "Is parent deploy source null setting {0}";
        internal const string IsPublishingWebLog = "Is publishing web log {0}";
        internal const string LinkResolverServiceUnavailable = "Link resolver service is unavailable";
        internal const string NavigationAddingAudienceData = "Navigation adding audience data {0}";
        internal const string NavigationAddingNodeTypeData = "Navigation adding node type data {0}";
        internal const string NavigationAddingNodeWithUrl = "Navigation adding node with url {0}";
        internal const string NavigationAttributeAudience = "Audience";
        internal const string NavigationAttributeCurrentParentNode = "CurrentParentNode";
        internal const string NavigationAttributeIsExternal = "IsExternal";
        internal const string NavigationAttributeIsVisible = "IsVisible";
        internal const string NavigationAttributeNodeType = "NodeType";
        internal const string NavigationBaseUrl = "Navigation base url {0}";
        internal const string NavigationChildNodes = "ChildNodes";
        internal const string NavigationErrorAddingNodeAsChild = "Navigation error adding node as child {0}";
        internal const string NavigationErrorCreatingNavNode = "Navigation error creating nav node {0}";
        internal const string NavigationErrorExcludedSite = "Navigation error excluded site {0}";
        internal const string NavigationErrorRegisteringTitle = "Navigation error registering title {0}";
        internal const string NavigationErrorRegisteringUrl = "Navigation error registering url {0}";
        internal const string NavigationExcludedGuidIsEmpty = "Navigation excluded guid is empty {0}";
        internal const string NavigationExistingCurrentNavigationExcludedUrls = "Navigation existing current navigation excluded urls {0}";
        internal const string NavigationExistingNavigationExcludedUrls = "Navigation existing navigation excluded urls {0}";
        internal const string NavigationExludingHiddenCurrentNavUrlsDone = "Navigation exluding hidden current nav urls done {0}";
        internal const string NavigationExludingHiddenGobalNavUrlsDone = "Navigation exluding hidden gobal nav urls done {0}";
        internal const string NavigationExtractGuid = "Navigation extract guid {0}";
        internal const string NavigationFailedToCheckOnGlobalNavInParent = "Navigation failed to check on global nav in parent {0}";
        internal const string NavigationFailedToCheckOnTopNavBarInParent = "Navigation failed to check on top nav bar in parent {0}";
        internal const string NavigationIdAttribute = "Id";
        internal const string NavigationInsertedNode = "Navigation inserted node {0}";
        internal const string NavigationListItemUrlsWithGuid = "Navigation list item urls with guid {0}";
        internal const string NavigationNextDepthIsNotFound = "Navigation next depth is not found {0}";
        internal const string NavigationNoAttributeValue = "Navigation no attribute value {0}";
        internal const string NavigationNodeIdAttribute = "NodeId";
        internal const string NavigationObjectId = "ObjectId=";
        internal const string NavigationOldParent = "Navigation old parent {0}";
        internal const string NavigationOrigAudienceData = "Navigation orig audience data {0}";
        internal const string NavigationParentId = "Navigation parent id {0}";
        internal const string NavigationParentIdAttribute = "ParentId";
        internal const string NavigationProblemAddingNode = "Navigation problem adding node {0}";
        internal const string NavigationReadNodeType = "Navigation read node type {0}";
        internal const string NavigationReadUrlLog = "Navigation read url log {0}";
        internal const string NavigationRegisteredGuid = "Navigation registered guid {0}";
        internal const string NavigationRegisteredUrl = "Navigation registered url {0}";
        internal const string NavigationResolvedUrl = "Navigation resolved url {0}";
        internal const string NavigationRootNodeName = "Navigation";
        internal const string NavigationSkippingNode = "Navigation skipping node {0}";
        internal const string NavigationTaxonomyNodeId = "Navigation taxonomy node id {0}";
        internal const string NavigationTitle = "Navigation title {0}";
        internal const string NavigationTitleIsExternal = "Navigation title is external {0}";
        internal const string NavigationUrlsWithGuid = "Navigation urls with guid {0}";
        internal const string NavigationWebPropertyDoesNotContainCurrentNavProperty = "Navigation web property does not contain current nav property {0}";
        internal const string NavigationWebPropertyDoesNotContainProperty = "Navigation web property does not contain property {0}";
        internal const string NavigationWriteAudience = "Navigation write audience {0}";
        internal const string NavigationWriteIsExternal = "Navigation write is external {0}";
        internal const string NavigationWriteIsVisible = "Navigation write is visible {0}";
        internal const string NavigationWriteNodeId = "Navigation write node id {0}";
        internal const string NavigationWriteNodeType = "Navigation write node type {0}";
        internal const string NavigationWriteParentId = "Navigation write parent id {0}";
        internal const string NavigationWriteParentNodeId = "Navigation write parent node id {0}";
        internal const string NavigationWriteTitle = "Navigation write title {0}";
        internal const string NoQuickLaunchToCreate = "No quick launch to create {0}";
        internal const string OnTopNavigationBarSetting = "On top navigation bar setting {0}";
        internal const string OpenCurlyBracket = "{";
        internal const string ParentNodeAttribute = "ParentId";
        internal const string PortalSiteMapProviderNotFound = "Portal site map provider not found {0}";
        internal const string QuestionMark = "?";
        internal const string QuickLaunch2010Title = "Libraries";
        internal const string QuickLaunchFormat = "Quick launch format {0}";
        internal const string QuickLaunchLegacyTitle = "Documents";
        internal const string QuickLaunchNavXml = "Quick launch nav xml {0}";
        internal const string QuickLaunchSitesNode = "Sites";
        internal const string QuickLaunchSitesNodeAlt = "Subsites";
        internal const string ReadingSiteMapNode = "Reading site map node {0}";
        internal const string ReadingTopNavigation = "Reading top navigation {0}";
        internal const string ReadingTopNavigationComplete = "Reading top navigation complete {0}";
        internal const string SemiColon = ";";
        internal const string SiteMapChildNodesCount = "Site map child nodes count {0}";
        internal const string SiteMapNodeChildren = "Site map node children {0}";
        internal const string SiteMapNodeNotArea = "Site map node not area {0}";
        internal const string SiteMapNodeNotFound = "Site map node not found {0}";
        internal const string SiteMapNodeType = "Site map node type {0}";
        internal const string SkippedNode = "Skipped node {0}";
        internal const string SkippingNonPublishingNode = "Skipping non publishing node {0}";
        internal const string SystemNavigationTaxonomyNodeStore = "TaxonomyNavigationNodeStore";
        internal const string TitleAttribute = "Title";
        internal const string TopNavigationBarReadComplete = "Top navigation bar read complete {0}";
        internal const string TopNavigationBarXml = "Top navigation bar xml {0}";
        internal const string TopNavigationErrorRegisteringTitle = "Top navigation error registering title {0}";
        internal const string TopNavigationNavXml = "Top navigation nav xml {0}";
        internal const string TopNavigationNextDepthIsNotFound = "Top navigation next depth is not found {0}";
        internal const string TopNavigationNodeAdded = "Top navigation node added {0}";
        internal const string TopNavigationNodeCount = "Top navigation node count {0}";
        internal const string TopNavigationSkippedTitle = "Home";
        internal const string UrlAttribute = "Url";
        internal const string UrlSeparator = "/";
        internal const string UrlSlash = "/";
        internal const string UrlSlashBreakPoint = "/_layouts/";
        internal const string UrlSplitMarker = "#";
        internal const string WebInheritsNavigation = "Web inherits navigation {0}";
        internal const string WebIsRootWebLog = "Web is root web log {0}";
        internal const string WebServerRelativeUrlEmpty = "Web server relative url empty {0}";
        internal const string farModel = "Far Model";
    }

    /// <summary>
    /// Links that could not be resolved while migrating, with the web they were found on, for
    /// the migration report.
    /// </summary>
    internal static class ReportWriter
    {
        private static readonly System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> Unresolved =
            new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();

        internal static void AddToStack(string url, string webUrl)
        {
            lock (Unresolved)
                Unresolved.Add(new System.Collections.Generic.KeyValuePair<string, string>(url, webUrl));
            LogHelper.LogMessage("Unresolved link {0} on {1}", url, webUrl);
        }

        /// <summary>Reports each link of a web part's property that was not resolved.</summary>
        internal static void ReportResolvedPropertyIfNecessary(Microsoft.SharePoint.SPFile page, string webPartType, string webPartTitle, string webUrl, System.Collections.Generic.List<string> links)
        {
            foreach (string link in links)
            {
                LogHelper.LogMessage("{0} {1} on page {2}", webPartType, webPartTitle, page.Url);
                AddToStack(link, webUrl);
            }
        }
    }
}
