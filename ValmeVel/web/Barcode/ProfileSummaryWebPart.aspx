<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.ProfileSummaryWebPart" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>ProfileSummaryWebPart</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body>
  <form id="form1" runat="server">
    <brz:HelpControl ID="helpControl" runat="server" />
    <asp:Label ID="lblInfo" runat="server" />
    <asp:Label ID="lblNumProfiles" runat="server" />
    <brz:GridControl ID="NSGridControl1" runat="server">
    </brz:GridControl>
  </form>
</body>
</html>
