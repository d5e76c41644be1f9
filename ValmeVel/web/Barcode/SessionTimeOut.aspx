<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.SessionTimeOut" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>SessionTimeOut</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body>
  <form id="form1" runat="server">
    <brz:HelpControl ID="helpControl" runat="server" />
    <brz:PageTitleControl ID="PageTitleControl1" runat="server" />
    <brz:ExpandableSectionControl ID="topSection" runat="server" />
    <asp:Label ID="lblSessionTimeDesc" runat="server" />
  </form>
</body>
</html>
