<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.LicenseView" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>LicenseView</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body>
  <form id="form1" runat="server">
    <brz:HelpControl ID="helpControl" runat="server" />
    <brz:BreadCrumbControl ID="BreadCrumbControl1" runat="server" />
    <brz:PageTitleControl ID="PageTitleControl1" runat="server" />
    <brz:ExpandableSectionControl ID="sectionLicenseStatus" runat="server" />
    <asp:Label ID="licenseType" runat="server" />
    <asp:Label ID="statusInfo" runat="server" />
    <brz:ExpandableSectionControl ID="sectionDeviceLicenses" runat="server" />
    <asp:Label ID="deviceInfo" runat="server" />
    <brz:GridControl ID="deviceLicensesGridControl" runat="server">
    </brz:GridControl>
    <brz:StatusPanelControl ID="statusPanel" runat="server" />
    <brz:ExpandableSectionControl ID="sectionConsoleLicenses" runat="server" />
    <asp:Label ID="consoleInfo" runat="server" />
    <brz:GridControl ID="consoleLicensesGridControl" runat="server">
    </brz:GridControl>
    <asp:HiddenField ID="hidRequestAction" runat="server" />
  </form>
</body>
</html>
