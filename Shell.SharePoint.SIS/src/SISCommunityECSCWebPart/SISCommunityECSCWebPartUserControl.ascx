<%@ Control Language="C#" AutoEventWireup="true" Inherits="Shell.SharePoint.SIS.SISCommunityECSCWebPart.SISCommunityECSCWebPartUserControl" %>
<%@ Assembly Name="Shell.SharePoint.SIS" %>
<asp:Label ID="ErrorMessage" runat="server" ForeColor="Red" />
