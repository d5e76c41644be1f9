<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.ProfilePickerControl" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>ProfilePickerControl</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body id="body" runat="server">
  <form id="form1" runat="server">
    <brz:HelpControl ID="helpControl" runat="server" />
    <brz:DialogTitleControl ID="dialogTitle" runat="server" />
    <asp:TreeView ID="tvResourceTypes" runat="server" />
    <brz:StatusPanelControl ID="statusPanel" runat="server" />
    <asp:Button ID="btnApply" runat="server" OnClick="btnApply_Click" />
    <asp:Button ID="btnCancel" runat="server" OnClick="btnCancel_Click" />
    <brz:VirtualWindowManagerControl ID="virtualWindowManager" runat="server" />
  </form>
</body>
</html>
