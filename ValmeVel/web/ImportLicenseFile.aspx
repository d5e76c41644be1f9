<%@ Page Language="C#" Inherits="ValmeVel.ImportLicenseFile" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>ImportLicenseFile</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body>
  <form id="form1" runat="server">
    <brz:VirtualWindowManagerControl ID="virtualWindowManager" runat="server" />
    <lic:ImportWizardControl ID="ImportWizardControl" runat="server" />
  </form>
</body>
</html>
