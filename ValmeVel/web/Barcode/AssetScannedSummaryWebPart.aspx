<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.AssetScannedSummaryWebPart" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>AssetScannedSummaryWebPart</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body>
  <form id="form1" runat="server">
    <brz:HelpControl ID="helpControl" runat="server" />
    <asp:Label ID="lblInfo" runat="server" />
    <brz:SectionHeadingControl ID="FilterBySectionHeading" runat="server" />
    <asp:Label ID="lblLocation" runat="server" />
    <asp:DropDownList ID="ddlLocation" runat="server" />
    <asp:Label ID="lblDays" runat="server" />
    <asp:DropDownList ID="ddlDays" runat="server" />
    <brz:SectionHeadingControl ID="GroupBySectionHeading" runat="server" />
    <asp:Label ID="lblGroupby" runat="server" />
    <asp:DropDownList ID="ddlGroupBy" runat="server" />
    <brz:SectionHeadingControl ID="ResultsSectionHeading" runat="server" />
    <brz:GridControl ID="NSGridControl1" runat="server">
    </brz:GridControl>
  </form>
</body>
</html>
