<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.SyncProfile" %>
<!DOCTYPE html>
<html>
<head id="head1" runat="server">
  <title><asp:Literal ID="literalTitel" runat="server" /></title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
  <script type="text/javascript">
    function SetPageDirtyManually() { setPageDirtyCtrl(); }
    // The resource count of the profile's settings, as the handler works it out.
    function GetResourcesCount() {
      var level = document.getElementById('ddlLevelOfAssociation').value;
      var allowUserAndResources = document.getElementById('checkBoxAllowAddResources').checked;
      var request = new XMLHttpRequest();
      request.open('GET', 'AjaxActionHandler.ashx?Action=1&ProfileGuid=' + gsProfileGuid + '&Level=' + level + '&AllowUserAndResources=' + allowUserAndResources);
      request.onload = function () { document.getElementById('labelDownloadConfigurationCount').innerHTML = request.responseText; };
      request.send();
    }
  </script>
</head>
<body>
  <form id="form1" runat="server">
    <brz:HelpControl ID="helpControl" runat="server" />
    <brz:BreadCrumbControl ID="breadCrumb" runat="server" />
    <brz:PageTitleControl ID="pageTitle" runat="server" />
    <asp:Literal ID="literalPageHelp" runat="server" />
    <div id="tabControlParentDiv">
    <brz:TabHostControl ID="tabHostSyncProfile" runat="server">
    <brz:TabControl ID="tabResources" runat="server">
    <brz:SectionHeadingControl ID="sectionHeadingOrganization" runat="server" />
    <table><tr><td><asp:Label ID="labelPickerUsers" runat="server" /></td><td id="tdPickerUsers" runat="server"></td></tr></table>
    <table><tr><td><asp:Label ID="labelPickerDepartments" runat="server" /></td><td id="tdPickerDepartments" runat="server"></td></tr></table>
    <table><tr><td><asp:Label ID="labelPickerCostCenters" runat="server" /></td><td id="tdPickerCostCenters" runat="server"></td></tr></table>
    <table><tr><td><asp:Label ID="labelPickerLocations" runat="server" /></td><td id="tdPickerLocations" runat="server"></td></tr></table>
    <brz:SectionHeadingControl ID="shProcurementTypes" runat="server" />
    <table id="procurementPickersContainer" runat="server">
      <tr><td><asp:Label ID="lblPurchaseOrders" runat="server" /></td><td id="tdPurchaseOrders" runat="server"></td></tr>
      <tr><td><asp:Label ID="lblInvoices" runat="server" /></td><td id="tdInvoices" runat="server"></td></tr>
      <tr><td><asp:Label ID="lblStockRooms" runat="server" /></td><td id="tdStockRooms" runat="server"></td></tr>
    </table>
    <asp:Label ID="procurementNotAvailableNote" runat="server" />
    <brz:SectionHeadingControl ID="sectionHeadingProfileResources" runat="server" />
    <brz:ResourceTargetViewControl ID="resourceTargetViewProfileResources" runat="server" />
    <brz:SectionHeadingControl ID="sectionHeadingAssociatedResources" runat="server" />
    <asp:CheckBox ID="checkBoxSynchronizeAssociatedResources" runat="server" />
    <asp:Panel ID="pnlAssociatedResources" runat="server">
      <asp:Label ID="labelLevelOfAssociation" runat="server" />
      <asp:DropDownList ID="ddlLevelOfAssociation" runat="server" />
    </asp:Panel>
    <asp:HyperLink ID="hyperLinkProfileDownloadImpact" runat="server" />
    </brz:TabControl>
    <brz:TabControl ID="tabResourceTypes" runat="server">
    <brz:SectionHeadingControl ID="sectionHeadingDataClassAssociationPicker" runat="server" />
    <asp:Button ID="buttonDataClassAssociationPicker" runat="server" />
    <brz:SectionHeadingControl ID="sectionHeadingDataClasses" runat="server" />
    <asp:DataList ID="repeatedDataClasses" runat="server"><ItemTemplate><%# Eval("Name") %></ItemTemplate></asp:DataList>
    <brz:SectionHeadingControl ID="sectionHeadingAssociations" runat="server" />
    <asp:DataList ID="repeatedAssociations" runat="server"><ItemTemplate><%# Eval("Name") %></ItemTemplate></asp:DataList>
    </brz:TabControl>
    <brz:TabControl ID="tabPermissions" runat="server">
    <brz:SectionHeadingControl ID="sectionHeadingResourceTypes" runat="server" />
    <vv:GroupedCheckBoxList ID="groupedResourceTypes" runat="server" />
    <brz:SectionHeadingControl ID="sectionHeadingAvailableTemplates" runat="server" />
    <vv:GroupedCheckBoxList ID="groupedStandardTemplates" runat="server" />
    <vv:GroupedCheckBoxList ID="groupedCustomTemplates" runat="server" />
    <brz:SectionHeadingControl ID="sectionHeadingAutoPopulate" runat="server" />
    <asp:CheckBox ID="checkBoxAutoPopulate" runat="server" />
    <asp:Panel ID="panelAutoPopulate" runat="server">
      <asp:RadioButton ID="radioButtonBarcodeToSystem" runat="server" GroupName="AutoPopulate" />
      <asp:CheckBox ID="checkBoxHideSystem" runat="server" /><br />
      <asp:RadioButton ID="radioButtonSystemToBarcode" runat="server" GroupName="AutoPopulate" />
    </asp:Panel>
    <brz:SectionHeadingControl ID="sectionHeadingUploadVerification" runat="server" />
    <asp:CheckBox ID="checkBoxUploadVerification" runat="server" />
    <brz:SectionHeadingControl ID="sectionHeadingAllowAddResources" runat="server" />
    <asp:CheckBox ID="checkBoxAllowAddResources" runat="server" />
    <brz:SectionHeadingControl ID="sectionHeadingUpdateResourceTargets" runat="server" />
    <asp:CheckBox ID="checkBoxUpdateResourceTargets" runat="server" />
    </brz:TabControl>
    <brz:TabControl ID="tabInstallation" runat="server">
    <brz:SectionHeadingControl ID="sectionHeadingInstallation" runat="server" />
    <asp:Label ID="labelDownloadConfigurationCount" runat="server" />
    <asp:Button ID="buttonInstallation" runat="server" />
    <asp:Label ID="labelInstallation" runat="server" />
    <asp:Panel ID="panelUserResourcesAllowed" runat="server">
    <brz:SectionHeadingControl ID="sectionHeadingUserResources" runat="server" />
    <brz:ToolbarButtonControl ID="toolbarButtonUserResourcesAdd" runat="server" />
    <brz:ToolbarButtonControl ID="toolbarButtonUserResourcesRemove" runat="server" />
    <brz:ToolbarButtonControl ID="toolbarButtonUserResourcesRemoveAll" runat="server" />
    <brz:GridControl ID="gridUserResources" runat="server">
      <GridControlColumns>
        <brz:GridControlColumn ID="gridColumnUserResourcesGuid" DataField="" HeadingText="" />
        <brz:GridControlColumn ID="gridColumnUserResourcesType" DataField="" HeadingText="" />
        <brz:GridControlColumn ID="gridColumnUserResourcesName" DataField="" HeadingText="" />
        <brz:GridControlColumn ID="gridColumnUserResourcesSystemNumber" DataField="" HeadingText="" />
        <brz:GridControlColumn ID="gridColumnUserResourcesSerialNumber" DataField="" HeadingText="" />
        <brz:GridControlColumn ID="gridColumnUserResourcesBarcode" DataField="" HeadingText="" />
        <brz:GridControlColumn ID="gridColumnUserResourcesStatus" DataField="" HeadingText="" />
      </GridControlColumns>
    </brz:GridControl>
    <asp:Button ID="SaveUserSpecificResourcesButton" runat="server" OnClick="SaveUserSpecificResourcesButton_Click" />
    <asp:Button ID="CancelUserSpecificResourcesButton" runat="server" OnClick="CancelUserSpecificResourcesButton_Click" />
    </asp:Panel>
    </brz:TabControl>
    </brz:TabHostControl>
    </div>
    <brz:PageConfirmationControl ID="pageConfirmation" runat="server" OnClickApply="PageConfirmation_ClickApply" OnClickCancel="PageConfirmation_ClickCancel" />
    <brz:StatusPanelControl ID="statusPanel" runat="server" />
    <brz:PageDirtyControl ID="pageDirty" runat="server" />
    <brz:VirtualWindowManagerControl ID="virtualWindowManager" runat="server" />
    <asp:HiddenField ID="hidRequestAction" runat="server" />
  </form>
</body>
</html>
