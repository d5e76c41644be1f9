<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.ProfilePickerControlDetails" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>ProfilePickerControlDetails</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body>
  <form id="form1" runat="server">
    <brz:HelpControl ID="helpControl" runat="server" />
    <asp:Label ID="lbPgTitle" runat="server" />
    <asp:Table ID="tblDetails" runat="server" />
    <asp:Label ID="lblAttributesList" runat="server" />
    <asp:Table ID="tblAttributesList" runat="server" />
  </form>
</body>
</html>
