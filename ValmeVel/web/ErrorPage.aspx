<%@ Page Language="C#" Inherits="ValmeVel.ErrorPage" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
  <title>ErrorPage</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body>
  <form id="form1" runat="server">
    <brz:BreadCrumbControl ID="BreadCrumbControl1" runat="server" />
    <brz:PageTitleControl ID="PageTitleControl1" runat="server" />
    <brz:VirtualWindowManagerControl ID="virtualWindowManager" runat="server" />
    <brz:ExpandableSectionControl ID="ExpandableSectionControl1" runat="server" />
    <asp:Label ID="ErrorMessage" runat="server" />
  </form>
</body>
</html>
