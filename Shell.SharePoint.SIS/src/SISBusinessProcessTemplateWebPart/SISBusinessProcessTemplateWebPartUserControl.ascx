<%@ Control Language="C#" AutoEventWireup="true" Inherits="Shell.SharePoint.SIS.SISBusinessProcessTemplateWebPart.SISBusinessProcessTemplateWebPartUserControl" %>
<%@ Assembly Name="Shell.SharePoint.SIS" %>
<asp:Label ID="ErrorMessage" runat="server" ForeColor="Red" />
