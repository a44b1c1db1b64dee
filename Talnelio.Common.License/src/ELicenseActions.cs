namespace Talnelio.Common.License
{
    /// <summary>
    /// Action the Deployer asks the licensing service to check or count against a store's quota.
    /// </summary>
    public enum ELicenseActions
    {
        EvalLicense,
        Create,
        CREATE,
        CHANGE,
        CreateFolder,
        ImageReposCreate,
        NewWss,
        CommitSiteWithData
    }
}
