/*
 * Shared enums and interfaces for the SPS2003 side: kinds of connection state, farm and new
 * object, plus the contracts for services that commit top navigation, quick launch and web part
 * changes. The interfaces only declare members. Each service method takes the whole command object
 * named in its parameter.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// The values run from 0 to 4 in declaration order, with DoNotConnect as 0.
    /// </summary>
    public enum ConnectionStatus
    {
        DoNotConnect = 0,
        CheckPermissions,
        ModifyVirtualServers,
        CheckVirtualServers,
        Ready
    }

    public enum FarmType
    {
        SingleComputer,
        SmallFarm,
        MediumLargeFarm
    }

    public enum CreateNewType
    {
        List,
        DocumentLibrary,
        ImageLibrary,
        Folder
    }


    public interface ICreateSPS2003ObjectCommand
    {
        InfoItem CreatedItem { get; }
        bool Refresh();

    }

    public interface ISPS2003RootSite
    {
        Guid RootSiteId { get; set; }
        void SetSpsUsers(SPUserCollection spsUserNames);

        SPUserCollection GetSpsUsers();
        SPGroupCollection GetSpsGroups();
        void AddSpsUser(SPUser user);
        SPS2003Site GetSiteByWebID(Guid webID);
    }

    /// <summary>
    /// Each operation has one overload for AddWebPartsCommand and one for
    /// AddWelcomePageWebPartsCommand.
    /// </summary>
    interface IWebPartsService
    {
        bool AddWebPartsToPage(AddWebPartsCommand cmd);
        void GetTargetZonesFromMapping(AddWebPartsCommand cmd);
        void PopulateWebPartMappingEntry(AddWebPartsCommand cmd);
        bool AddWelcomePageWebPartsToPage(AddWelcomePageWebPartsCommand cmd);
        void GetTargetZonesFromMapping(AddWelcomePageWebPartsCommand cmd);
        void PopulateWebPartMappingEntry(AddWelcomePageWebPartsCommand cmd);
    }

    internal interface ISharePointPage
    {
        TzSPWebPartCollection TzSPWebPartCollection { get; }
        bool IsWelcomePage { get; }
        void AddWebPartToFile(TzSPWebPart webPart);
        void AddWebPartsToFile(IEnumerable<TzSPWebPart> webParts);
        void ReplaceWebPartsOfFile(IEnumerable<TzSPWebPart> webParts);
    }

    /// <summary>
    /// Three-state flag in which IGNORE stands alongside TRUE and FALSE.
    /// </summary>
    internal enum BoolIgnore
    {
        TRUE,
        FALSE,
        IGNORE,
    }

    public interface IQuickLaunchService
    {
        bool CommitUpdateQuickLaunch(Talnelio.DE2.SPS2003.Commands.AddQuickLaunchCommand addQuickLaunchCommand);
    }

    public interface ITopNavigationBarService
    {
        /// <summary>
        /// The command passed in exposes the OnTopNavigationBar, InheritParentNavigationBar and
        /// IsParentDeploySourceNull values that its ConcreteExecute sets.
        /// </summary>
        bool CommitUpdateTopNavigationBar(Talnelio.DE2.SPS2003.Commands.AddTopNavigationBarCommand addTopNavigationBarCommand);
    }
}
