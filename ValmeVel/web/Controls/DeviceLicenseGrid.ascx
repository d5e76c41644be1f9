<%@ Control Language="C#" Inherits="ValmeVel.Controls.DeviceLicenseGrid" %>
<asp:Label ID="UsedDeviceLicenseCountLabel" runat="server" />
<asp:Label ID="UsedDeviceLicenseCount" runat="server" />
<asp:Label ID="AvailableDeviceLicenseCountLabel" runat="server" />
<asp:Label ID="AvailableDeviceLicenseCount" runat="server" />
<asp:Label ID="TotalDeviceLicenseCountLabel" runat="server" />
<asp:Label ID="TotalDeviceLicenseCount" runat="server" />
<brz:GridControl ID="GridControl" runat="server" OnPreGridCallback="GridControl_OnPreGridCallback">
  <GridControlColumns>
    <brz:GridControlColumn ID="colDeviceId" DataField="" HeadingText="" />
    <brz:GridControlColumn ID="GridControlColumn1" DataField="" HeadingText="" />
    <brz:GridControlColumn ID="GridControlColumn2" DataField="" HeadingText="" />
    <brz:GridControlColumn ID="GridControlColumn3" DataField="" HeadingText="" />
    <brz:GridControlColumn ID="GridControlColumn4" DataField="" HeadingText="" />
    <brz:GridControlColumn ID="GridControlColumn5" DataField="" HeadingText="" />
    <brz:GridControlColumn ID="GridControlColumn6" DataField="" HeadingText="" />
    <brz:GridControlColumn ID="GridControlColumn7" DataField="" HeadingText="" />
    <brz:GridControlColumn ID="GridControlColumn8" DataField="" HeadingText="" />
    <brz:GridControlColumn ID="GridControlColumn9" DataField="" HeadingText="" />
    <brz:GridControlColumn ID="GridControlColumn10" DataField="" HeadingText="" />
    <brz:GridControlColumn ID="GridControlColumn11" DataField="" HeadingText="" />
  </GridControlColumns>
</brz:GridControl>
<brz:ToolbarButtonControl ID="recycleToolbarButton" runat="server" />
<brz:ToolbarButtonControl ID="recycleSelectedToolbarButton" runat="server" />
