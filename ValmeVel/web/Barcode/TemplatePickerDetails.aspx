<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.TemplatePickerDetails" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>TemplatePickerDetails</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
  <script type="text/javascript">
    // A tick posts back at once and is kept for the picker's Apply: nothing to confirm here.
    function showConfirmation(e) { }
  </script>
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
