<%@ Page Language="C#" AutoEventWireup="true" Inherits="Shell.SharePoint.SIS.Pages.AdminPage" %>
<%@ Assembly Name="Shell.SharePoint.SIS" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>SIS Administration</title>
</head>
<body>
    <form id="form1" runat="server">
        <SharePoint:QuickLaunchNavigationManager ID="QuickLaunchNavigationManager" runat="server" OnAddGroup="OnAddGroup" OnAddLink="OnAddLink">
            <SharePoint:LinkSection runat="server" GroupId="Shell.SharePoint.SIS.Monitoring" Title="Monitoring">
                <SharePoint:SectionLink runat="server" LinkId="Shell.SharePoint.SIS.Monitoring.Reporting" Text="Site reporting" NavigateUrl="/_layouts/Shell.SharePoint.SIS/Reporting/Reporting.aspx" />
            </SharePoint:LinkSection>
            <SharePoint:LinkSection runat="server" GroupId="Shell.SharePoint.SIS.Administration" Title="Administration">
                <SharePoint:SectionLink runat="server" LinkId="Shell.SharePoint.SIS.Administration.SiteInformation" Text="Site information settings" NavigateUrl="/_layouts/Shell.SharePoint.SIS/SiteInformationConfigurationPage.aspx" />
            </SharePoint:LinkSection>
            <SharePoint:LinkSection runat="server" GroupId="Shell.SharePoint.SIS.Security" Title="Security">
                <SharePoint:SectionLink runat="server" LinkId="Shell.SharePoint.SIS.Security.SISAdmins" Text="SIS Administrators" NavigateUrl="/_layouts/people.aspx" />
            </SharePoint:LinkSection>
        </SharePoint:QuickLaunchNavigationManager>
    </form>
</body>
</html>
