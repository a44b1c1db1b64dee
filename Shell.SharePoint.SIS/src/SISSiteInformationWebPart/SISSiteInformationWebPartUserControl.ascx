<%@ Control Language="C#" AutoEventWireup="true" Inherits="Shell.SharePoint.SIS.SISSiteInformationWebPart.SISSiteInformationWebPartUserControl" %>
<%@ Assembly Name="Shell.SharePoint.SIS" %>
<table>
    <tr>
        <td><b>Site owners</b> <asp:HyperLink ID="hlSiteOwners" runat="server" Text="(?)" Target="_blank" /></td>
        <td>
            <asp:Label ID="lbSiteOwners" runat="server" />
            <asp:HyperLink ID="hlMoreSiteOwners" runat="server" Visible="false" Text="More site owners..." NavigateUrl="javascript:var d=document.getElementById('SISMoreSiteOwners');d.style.display=d.style.display=='none'?'block':'none';" />
            <div id="SISMoreSiteOwners" style="display: none;"><asp:Label ID="lbAdditionalSiteOwners" runat="server" /></div>
        </td>
    </tr>
    <tr>
        <td><b>Security classification</b> <asp:HyperLink ID="hlClassification" runat="server" Text="(?)" Target="_blank" /></td>
        <td><asp:Label ID="lbClassification" runat="server" /></td>
    </tr>
    <tr>
        <td><b>Export control</b> <asp:HyperLink ID="hlExportControl" runat="server" Text="(?)" Target="_blank" /></td>
        <td><asp:Label ID="lbExportControl" runat="server" /></td>
    </tr>
</table>
<asp:Panel ID="pnlRecordManagement" runat="server" Visible="false">
    <b>Record declaration</b> <asp:HyperLink ID="hlRecordDeclaration" runat="server" Text="(?)" Target="_blank" /><br />
    <asp:Label ID="lbImplicitDeclare" runat="server" /><br />
    <asp:Label ID="lbExplicitDeclare" runat="server" /><br />
    <asp:HyperLink ID="hlRecordFocalPoint" runat="server" Text="Record focal point" Target="_blank" />
</asp:Panel>
