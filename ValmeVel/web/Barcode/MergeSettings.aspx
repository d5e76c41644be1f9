<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.MergeSettings" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>MergeSettings</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body>
  <form id="form1" runat="server">
    <brz:HelpControl ID="helpControl" runat="server" />
    <brz:BreadCrumbControl ID="BreadCrumbControl1" runat="server" />
    <brz:PageTitleControl ID="PageTitleControl1" runat="server" />
    <brz:PageDirtyControl ID="pageDirtyCtrl" runat="server" />
    <brz:ExpandableSectionControl ID="topSection" runat="server" />
    <asp:Label ID="lblMergeDescription" runat="server" />
    <asp:Panel ID="panelMergeKeys" runat="server" />
    <brz:PageConfirmationControl ID="ButtonsStatusCtrl" runat="server" OnClickApply="ButtonsStatusCtrl_ClickApply" OnClickCancel="ButtonsStatusCtrl_ClickCancel" />
    <brz:StatusPanelControl ID="statusPanel" runat="server" />
  </form>
</body>
</html>
