<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.QuickLinksWebPart" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>QuickLinksWebPart</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body>
  <form id="form1" runat="server">
    <brz:HelpControl ID="helpControl" runat="server" />
    <brz:VirtualWindowManagerControl ID="vwmc" runat="server" />
    <asp:Label ID="lblInfo" runat="server" />
    <table id="linksTable" runat="server"></table>
  </form>
</body>
</html>
