<%@ Page Language="C#" Inherits="ValmeVel.ViewLicensePage" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>ViewLicensePage</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body>
  <form id="form1" runat="server">
    <brz:BreadCrumbControl ID="BreadCrumbControl1" runat="server" />
    <brz:PageTitleControl ID="PageTitleControl1" runat="server" />
    <brz:VirtualWindowManagerControl ID="virtualWindowManager" runat="server" />
    <brz:ExpandableSectionControl ID="ExpandableSectionControl1" runat="server" />
    <lic:LicenseFileGridControl ID="LicenseFileGridControl" runat="server" />
    <brz:ExpandableSectionControl ID="ExpandableSectionControl2" runat="server" />
    <lic:DeviceLicenseGrid ID="DeviceLicenseGridControl" runat="server" />
  </form>
</body>
</html>
