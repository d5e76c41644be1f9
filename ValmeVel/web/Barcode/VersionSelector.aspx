<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.VersionSelector" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>VersionSelector</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body>
  <form id="form1" runat="server">
    <brz:HelpControl ID="helpControl" runat="server" />
    <brz:DialogTitleControl ID="dialogTitle" runat="server" />
    <asp:Literal ID="lblPageInfo" runat="server" />
    <asp:Literal ID="lblSelector" runat="server" />
    <asp:DropDownList ID="ddlSelector" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlSelector_SelectedIndexChanged" />
    <brz:GridControl ID="grdVersion" runat="server">
    </brz:GridControl>
    <brz:StatusPanelControl ID="statusPanel" runat="server" />
    <brz:PageConfirmationControl ID="ConfirmationControl" runat="server" OnClickCancel="ConfirmationControl_ClickCancel" OnClickApply="ConfirmationControl_ClickApply" />
    <brz:VirtualWindowManagerControl ID="virtualWindowManager" runat="server" />
  </form>
</body>
</html>
