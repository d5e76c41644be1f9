<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.LicenseExpired" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>LicenseExpired</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body>
  <form id="form1" runat="server">
    <brz:HelpControl ID="helpControl" runat="server" />
    <brz:BreadCrumbControl ID="BreadCrumbControl1" runat="server" />
    <brz:PageTitleControl ID="PageTitleControl1" runat="server" />
    <brz:ExpandableSectionControl ID="ExpandableSectionControl1" runat="server" />
    <div id="contentFrame" runat="server"></div>
  </form>
</body>
</html>
