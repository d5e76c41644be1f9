<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.ProcessRequest" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>ProcessRequest</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body>
  <form id="form1" runat="server">
    <brz:HelpControl ID="helpControl" runat="server" />
    <brz:DialogTitleControl ID="dialogTitle" runat="server" />
    <asp:Literal ID="lblPageInfo" runat="server" />
    <div id="progressDIV" runat="server"></div>
    <brz:StatusPanelControl ID="statusPanel" runat="server" />
    <asp:Button ID="btnCancel" runat="server" />
    <asp:Button ID="btnClose" runat="server" />
    <brz:VirtualWindowManagerControl ID="virtualWindowManager" runat="server" />
  </form>
</body>
</html>
