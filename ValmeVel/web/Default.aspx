<%@ Page Language="C#" Inherits="ValmeVel.Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Default</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body>
  <form id="form1" runat="server">
    <brz:VirtualWindowManagerControl ID="virtualWindowManager" runat="server" />
    <brz:ExpandableSectionControl ID="ExpandableSectionControl1" runat="server" />
    <lic:LicensesSummary ID="LicensesSummary" runat="server" />
  </form>
</body>
</html>
