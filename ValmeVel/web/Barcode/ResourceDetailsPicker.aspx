<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.ResourceDetailsPicker" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>ResourceDetailsPicker</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body>
  <form id="form1" runat="server">
    <input type="hidden" id="hidConfirmAccept" runat="server" />
    <brz:HelpControl ID="helpControl" runat="server" />
    <brz:DialogTitleControl ID="dialogTitle" runat="server" />
    <asp:Literal ID="lblPageInfo" runat="server" />
    <div id="EditControlDIV" runat="server"></div>
    <asp:Panel ID="divResourceName" runat="server" />
    <asp:Label ID="lblNameConflict" runat="server" />
    <asp:TextBox ID="txtNameConflict" runat="server" />
    <vvc:BarcodeEditCreateResource ID="resourceDetailsEditor" runat="server" />
    <brz:StatusPanelControl ID="statusPanel" runat="server" />
    <asp:Button ID="btnClose" runat="server" />
    <brz:VirtualWindowManagerControl ID="virtualWindowManager" runat="server" />
  </form>
</body>
</html>
