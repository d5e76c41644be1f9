<%@ Control Language="C#" Inherits="ValmeVel.Controls.LicenseFileGridControl" %>
<asp:Label ID="LicenseFileCountLabel" runat="server" />
<asp:Label ID="LicenseFileCount" runat="server" />
<asp:Label ID="TotalLicenseCountLabel" runat="server" />
<asp:Label ID="TotalLicenseCount" runat="server" />
<brz:GridControl ID="GridControl" runat="server" OnPreGridCallback="GridControl_OnPreGridCallback">
  <GridControlColumns>
    <brz:GridControlColumn ID="colLicenseFileDbId" DataField="" HeadingText="" />
    <brz:GridControlColumn ID="colLicenseFileId" DataField="" HeadingText="" />
    <brz:GridControlColumn ID="colInstalledDate" DataField="" HeadingText="" />
    <brz:GridControlColumn ID="colExpiryDate" DataField="" HeadingText="" />
    <brz:GridControlColumn ID="colMaxClientNumber" DataField="" HeadingText="" />
    <brz:GridControlColumn ID="colStatusString" DataField="" HeadingText="" />
    <brz:GridControlColumn ID="colInstalledDateString" DataField="" HeadingText="" />
    <brz:GridControlColumn ID="colExpiryDateString" DataField="" HeadingText="" />
    <brz:GridControlColumn ID="colMaxClientNumberString" DataField="" HeadingText="" />
    <brz:GridControlColumn ID="colStyleByStatus" DataField="" HeadingText="" />
  </GridControlColumns>
</brz:GridControl>
<brz:ToolbarButtonControl ID="importToolbarButton" runat="server" />
<brz:ToolbarButtonControl ID="deleteToolbarButton" runat="server" />
<brz:ToolbarButtonControl ID="downloadToolbarButton" runat="server" />
<brz:ToolbarButtonControl ID="deleteSelectedToolBarButton" runat="server" />
