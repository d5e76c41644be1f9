<%@ Control Language="C#" Inherits="ValmeVel.Controls.LicensesSummary" %>
<asp:Label ID="NumberOfValidLicensesLabel" runat="server" />
<asp:Label ID="NumberOfExpiredLicensesLabel" runat="server" />
<asp:Label ID="NumberOfInUseDeviceLicensesLabel" runat="server" />
<asp:Label ID="NumberOfAvailableDeviceLicensesLabel" runat="server" />
