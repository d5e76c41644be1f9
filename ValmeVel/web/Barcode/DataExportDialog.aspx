<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.DataExportDialog" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
  <title><asp:Literal ID="literalTitle" runat="server" /></title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body>
  <form id="form1" runat="server">
    <brz:HelpControl ID="helpControl" runat="server" />
    <brz:DialogTitleControl ID="dialogTitle" runat="server" />
    <asp:Label ID="labelProgressCheck" runat="server" />
    <asp:Label ID="labelProgressDownload" runat="server" />
    <brz:VirtualWindowManagerControl ID="virtualWindowManager" runat="server" />
  </form>
</body>
</html>
