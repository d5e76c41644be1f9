<%@ Page Language="C#" Inherits="ValmeVel.RedeemProcess" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>RedeemProcess</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body>
  <form id="form1" runat="server">
    <brz:VirtualWindowManagerControl ID="virtualWindowManager" runat="server" />
    <lic:RedeemWizardControl ID="RedeemWizard" runat="server" />
    <lic:ImportWizardControl ID="ImportWizard" runat="server" />
  </form>
</body>
</html>
