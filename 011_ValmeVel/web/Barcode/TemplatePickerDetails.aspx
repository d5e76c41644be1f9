<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.TemplatePickerDetails" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>TemplatePickerDetails</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body>
  <form id="form1" runat="server">
    <brz:HelpControl ID="helpControl" runat="server" />
    <asp:Label ID="lbPgTitle" runat="server" />
    <asp:Table ID="tblDetails" runat="server" />
    <asp:Label ID="lblAttributesList" runat="server" />
    <asp:Table ID="tblAttributesList" runat="server" />
    <brz:StatusPanelControl ID="statusPanel" runat="server" />
  </form>
</body>
</html>
