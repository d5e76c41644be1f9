<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.ResourceUploads" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>ResourceUploads</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body>
  <form id="form1" runat="server">
    <asp:DropDownList ID="ddList" runat="server" />
    <asp:Label ID="lblGroupby" runat="server" />
    <brz:HelpControl ID="helpControl" runat="server" />
    <div id="divHeader" runat="server"></div>
    <brz:BreadCrumbControl ID="BreadCrumbControl1" runat="server" />
    <brz:PageTitleControl ID="PageTitleControl1" runat="server" />
    <brz:StatusPanelControl ID="statusPanel" runat="server" />
    <brz:ExpandableSectionControl ID="ExpandableSectionControl1" runat="server" />
    <asp:Literal ID="lblInfo" runat="server" />
    <asp:Literal ID="lblWarning" runat="server" />
    <brz:StatusPanelControl ID="gridStatusPanel" runat="server" />
    <brz:ToolbarControl ID="gridToolbar" runat="server" />
    <div id="CriteriaDIV" runat="server"></div>
    <brz:ExpandableSectionControl ID="escCriteria" runat="server" />
    <asp:Literal ID="lblResType" runat="server" />
    <asp:DropDownList ID="ddlResType" runat="server" />
    <asp:Literal ID="lblVersion" runat="server" />
    <asp:DropDownList ID="ddlVersion" runat="server" />
    <asp:Literal ID="lblConflict" runat="server" />
    <asp:DropDownList ID="ddlConflict" runat="server" />
    <asp:Literal ID="lblNew" runat="server" />
    <asp:DropDownList ID="ddlNew" runat="server" />
    <asp:Literal ID="lblUser" runat="server" />
    <asp:DropDownList ID="ddlUser" runat="server" />
    <asp:Literal ID="lblDevice" runat="server" />
    <asp:DropDownList ID="ddlDevice" runat="server" />
    <brz:GridControl ID="GridControl1" runat="server">
      <GridControlColumns>
        <brz:GridControlColumn ID="colKey" DataField="_batchResGuid" />
        <brz:GridControlColumn ID="colResourceName" DataField="ResourceName" />
        <brz:GridControlColumn ID="colNSName" DataField="NSName" />
        <brz:GridControlColumn ID="colResourceType" DataField="TypeName" />
        <brz:GridControlColumn ID="colVersion" DataField="Version" />
        <brz:GridControlColumn ID="colIsNew" DataField="IsNew" />
        <brz:GridControlColumn ID="colInConflict" DataField="InConlfict" />
        <brz:GridControlColumn ID="colConflictCount" DataField="ConflictCount" />
      </GridControlColumns>
    </brz:GridControl>
    <bcc:MessagePanel ID="messagePanel" runat="server" />
    <asp:Panel ID="panelRequestAction" runat="server" />
    <brz:VirtualWindowManagerControl ID="virtualWindowManager" runat="server" />
  </form>
</body>
</html>
