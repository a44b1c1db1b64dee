<%@ Page Language="C#" AutoEventWireup="true" Inherits="Shell.SharePoint.SIS.Pages.ReportingPage" %>
<%@ Assembly Name="Shell.SharePoint.SIS" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Site reporting</title>
    <script type="text/javascript">
        function ShowHideDiv(id) {
            var div = document.getElementById(id);
            div.style.display = div.style.display == 'none' ? 'block' : 'none';
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <div>
            <a id="A1" runat="server" href="/_layouts/settings.aspx"><SharePoint:EncodedLiteral ID="EncodedLiteral1" runat="server" Text="Site Settings" EncodeMethod="HtmlEncode" /></a>
            <SharePoint:ClusteredDirectionalSeparatorArrow ID="ClusteredDirectionalSeparatorArrow1" runat="server" />
            <asp:Literal ID="Literal1" runat="server" Text="Site reporting" />
        </div>
        <table>
            <tr><td><asp:Image ID="imageSecurityClassification" runat="server" /></td><td><b>Security classification</b><br /><asp:Label ID="labelSecurityClassification" runat="server" /></td></tr>
            <tr><td><asp:Image ID="imageExportControl" runat="server" /></td><td><b>Export control</b><br /><asp:Label ID="labelExportControl" runat="server" /></td></tr>
            <tr><td><asp:Image ID="imageKeepFileLocal" runat="server" /></td><td><b>Keep file local</b><br /><asp:Label ID="labelKeepFileLocal" runat="server" /></td></tr>
            <tr><td><asp:Image ID="imageGRMCompliancy" runat="server" /></td><td><b>GRM compliancy</b><br /><asp:Label ID="labelGRMCompliancy" runat="server" /></td></tr>
            <tr><td><asp:Image ID="imageMMSConsistency" runat="server" /></td><td><b>MMS consistency</b><br /><asp:Label ID="labelMMSConsistency" runat="server" /></td></tr>
        </table>
    </form>
</body>
</html>
