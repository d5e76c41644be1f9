<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.TemplatePicker" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
  <title>TemplatePicker</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body id="body" runat="server">
  <form id="form1" runat="server">
    <brz:HelpControl ID="helpControl" runat="server" />
    <brz:DialogTitleControl ID="dialogTitle" runat="server" />
    <div id="treeDIV" runat="server"></div>
    <iframe name="details_frame" width="100%" height="300"></iframe>
    <asp:Button ID="btnApply" runat="server" OnClick="btnApply_Click" />
    <asp:Button ID="btnCancel" runat="server" OnClick="btnCancel_Click" />
    <brz:StatusPanelControl ID="statusPanel" runat="server" />
    <brz:VirtualWindowManagerControl ID="virtualWindowManager" runat="server" />
  </form>
</body>
</html>
