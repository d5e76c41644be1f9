<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.NoBarcodeAssetsWebPart" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>NoBarcodeAssetsWebPart</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body>
  <form id="form1" runat="server">
    <brz:HelpControl ID="helpControl" runat="server" />
    <asp:Label ID="lblInfo" runat="server" />
    <asp:Literal ID="lblSeeAllItems" runat="server" />
    <brz:GridControl ID="NSGridControl1" runat="server">
    </brz:GridControl>
  </form>
</body>
</html>
