<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.AddToExportList" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title><asp:Literal ID="LiteralTitel" runat="server" /></title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body>
  <form id="form1" runat="server">
    <brz:HelpControl ID="helpControl" runat="server" />
    <brz:DialogTitleControl ID="dialogTitle" runat="server" />
    <asp:Label ID="LabelResources" runat="server" />
    <asp:Label ID="LabelProfile" runat="server" />
    <asp:DropDownList ID="DropDownListProfile" runat="server" />
    <brz:PageConfirmationControl ID="PageConfirmation" runat="server" OnClickOK="PageConfirmation_ClickOK" OnClickCancel="PageConfirmation_ClickCancel" />
    <brz:StatusPanelControl ID="StatusPanel" runat="server" />
  </form>
</body>
</html>
