<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.ResourcePicker" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>ResourcePicker</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body>
  <form id="form1" runat="server">
    <brz:HelpControl ID="helpControl" runat="server" />
    <brz:ResourceSelectorControl ID="resourceSelector" runat="server" OnOkClicked="ResourceSelector_OkClicked" />
    <brz:VirtualWindowManagerControl ID="virtualWindowManager" runat="server" />
  </form>
</body>
</html>
