<%@ Page Language="C#" Inherits="ValmeVel.ImportLicenseFileOption" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>ImportLicenseFileOption</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body>
  <form id="form1" runat="server">
    <brz:VirtualWindowManagerControl ID="virtualWindowManager" runat="server" />
    <asp:Label ID="ServerIdLabel" runat="server" />
    <asp:Label ID="ImportDescription" runat="server" />
    <asp:Label ID="RedeemDescription" runat="server" />
  </form>
</body>
</html>
