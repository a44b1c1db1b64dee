<%@ Page Language="C#" AutoEventWireup="true" Inherits="Shell.SharePoint.SIS.Pages.SiteInformationConfigurationPage" %>
<%@ Assembly Name="Shell.SharePoint.SIS" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Site information settings</title>
</head>
<body>
    <form id="form1" runat="server">
        <div>
            <a id="A1" runat="server" href="/sites/SISAdmin"><SharePoint:EncodedLiteral ID="EncodedLiteral1" runat="server" Text="SIS Administration" EncodeMethod="HtmlEncode" /></a>
            <SharePoint:ClusteredDirectionalSeparatorArrow ID="ClusteredDirectionalSeparatorArrow1" runat="server" />
            <asp:Literal ID="Literal1" runat="server" Text="Site information settings" />
        </div>
        <table>
            <tr><td>Site owner help link</td><td><SharePoint:InputFormTextBox ID="tbSiteOwner" runat="server" Width="400" /></td></tr>
            <tr><td>Security classification help link</td><td><SharePoint:InputFormTextBox ID="tbSecurityClassification" runat="server" Width="400" /></td></tr>
            <tr><td>Export control help link</td><td><SharePoint:InputFormTextBox ID="tbExportControl" runat="server" Width="400" /></td></tr>
            <tr><td>Record management help link</td><td><SharePoint:InputFormTextBox ID="tbRecordManagement" runat="server" Width="400" /></td></tr>
            <tr><td>Record focal point link</td><td><SharePoint:InputFormTextBox ID="tbRecordFocalPoint" runat="server" Width="400" /></td></tr>
        </table>
        <asp:Button ID="btUpdateSettings" runat="server" Text="OK" OnClick="ButtonOK_Click" />
        <asp:Button ID="btCancel" runat="server" Text="Cancel" OnClick="CancelButton_Click" CausesValidation="false" />
    </form>
</body>
</html>
