using Talnelio.Common.Security;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// SharePoint 2010 through the remote deployer service: the SharePoint 2007 manager's members
    /// serve it unchanged but for its template manager, which reads solution packages
    /// (SPS2013ContentsManager derives from it).
    /// </summary>
    public class SPS2010ContentsManager : SPS2007ContentsManager
    {
        public SPS2010ContentsManager(SPS2003NetworkConfiguration netConfig, ADSecurityEntityCollection globalADUserList)
            : base(netConfig, globalADUserList)
        {
        }

        public override SPSTemplateManager TemplateManager
        {
            get { return _templateManager ?? (_templateManager = new SPS2010TemplateManager(this)); }
        }
    }
}
