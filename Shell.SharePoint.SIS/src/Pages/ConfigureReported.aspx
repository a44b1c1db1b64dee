<%@ Page Language="C#" AutoEventWireup="true" Inherits="Shell.SharePoint.SIS.Pages.ReportingSettingsPage" %>
<%@ Assembly Name="Shell.SharePoint.SIS" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Reporting settings</title>
</head>
<body>
    <form id="form1" runat="server">
        <div>
            <a id="A1" runat="server" href="/_layouts/settings.aspx"><SharePoint:EncodedLiteral ID="EncodedLiteral1" runat="server" Text="Site Settings" EncodeMethod="HtmlEncode" /></a>
            <SharePoint:ClusteredDirectionalSeparatorArrow ID="ClusteredDirectionalSeparatorArrow1" runat="server" />
            <asp:Literal ID="Literal1" runat="server" Text="Reporting settings" />
        </div>
        <table>
            <tr>
                <td>GRM lower limit (records a month)</td>
                <td>
                    <SharePoint:InputFormTextBox ID="tbGRMLowerLimit" runat="server" />
                    <SharePoint:InputFormRangeValidator ID="rvGRMLowerLimit" runat="server" ControlToValidate="tbGRMLowerLimit" Type="Integer" MinimumValue="0" MaximumValue="2147483647" ErrorMessage="Enter a whole number of 0 or more." />
                </td>
            </tr>
            <tr>
                <td>GRM higher limit (records a month)</td>
                <td>
                    <SharePoint:InputFormTextBox ID="tbGRMHigherLimit" runat="server" />
                    <SharePoint:InputFormCompareValidator ID="cvGRMHigherLimit" runat="server" ControlToValidate="tbGRMHigherLimit" ControlToCompare="tbGRMLowerLimit" Type="Integer" Operator="GreaterThanEqual" ErrorMessage="Enter a whole number not below the lower limit." />
                </td>
            </tr>
            <tr>
                <td>GRM information link</td>
                <td>
                    <SharePoint:InputFormTextBox ID="tbInfoLinkGRM" runat="server" Width="400" />
                    <SharePoint:InputFormRequiredFieldValidator ID="cvInfoLinkGRM" runat="server" ControlToValidate="tbInfoLinkGRM" ErrorMessage="Enter a link." />
                </td>
            </tr>
            <tr>
                <td>MMS information link</td>
                <td>
                    <SharePoint:InputFormTextBox ID="tbInfoLinkMMS" runat="server" Width="400" />
                    <SharePoint:InputFormRequiredFieldValidator ID="rvInfoLinkMMS" runat="server" ControlToValidate="tbInfoLinkMMS" ErrorMessage="Enter a link." />
                </td>
            </tr>
        </table>
        <asp:Button ID="btUpdateSettings" runat="server" Text="OK" OnClick="ButtonOK_Click" />
        <asp:Button ID="btCancel" runat="server" Text="Cancel" OnClick="CancelButton_Click" CausesValidation="false" />
    </form>
</body>
</html>
