<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.Template" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Template</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
  <script type="text/javascript">
    <%= JavaScriptBlock %>
    // A grid action is the grid's callback: the page answers it with the spinner image, then the
    // page posts back to show the grid.
    function postGridAction(action) {
      var form = document.forms[0];
      var field = document.getElementById('gridAction');
      field.value = action;
      var request = new XMLHttpRequest();
      request.open('POST', form.action);
      request.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
      request.onload = function () { field.value = ''; form.submit(); };
      request.send(new URLSearchParams(new FormData(form)).toString());
    }
    // The handheld's screen for this template, from the preview variables above; a post-back
    // before Apply emits none, and the page says to apply first.
    function showPreview() {
      var area = document.getElementById('previewArea');
      var message = document.getElementById('previewDisabledMsg');
      var shown = typeof tmplName != 'undefined';
      message.style.display = shown ? 'none' : '';
      area.style.display = shown ? '' : 'none';
      if (!shown) return;
      function esc(text) { var div = document.createElement('div'); div.textContent = text; return div.innerHTML; }
      function box(label, checked) { return '<div><input type="checkbox" disabled="disabled"' + (checked ? ' checked="checked"' : '') + '/> ' + esc(label) + '</div>'; }
      var html = '<div class="PreviewTitle">' + esc(tmplName) + '</div>';
      if (scanFieldType == 'Radio')
        html += '<div><input type="radio" disabled="disabled" checked="checked"/> ' + esc(lblBarcode) + ' <input type="radio" disabled="disabled"/> ' + esc(lblSerialNo) + '</div>';
      html += '<div>' + esc(scanFieldLabel) + ': <input type="text" disabled="disabled" placeholder="' + esc(lblScannedValue) + '"/></div>';
      if (showAlternateField == 'True') html += '<div>' + esc(lblSerialNo) + ': <input type="text" disabled="disabled"/></div>';
      if (showResType == 'True') html += '<div>' + esc(lblAssetType) + ':</div>';
      if (showResname == 'True') html += '<div>' + esc(lblName) + ': <input type="text" disabled="disabled"/></div>';
      if (showAssetType == 'True') html += '<div>' + esc(lblResType) + ': <select disabled="disabled"></select></div>';
      html += '<div class="PreviewHeading">' + esc(lblSetPropertiesAssetDetails) + '</div>';
      for (var i = 0; i < jsArr.length; i++) {
        html += '<div>' + (showCheckBoxes == 'True' ? '<input type="checkbox" disabled="disabled"/> ' : '') + esc(jsArr[i][3]) + ': '
          + (isView == 'True' ? '' : '<input type="text" disabled="disabled"/>') + '</div>';
      }
      if (displCreateNew == 'True') html += box(lblCreateNewonUnknown, createNew == 'True');
      if (displUpdateLastScanned == 'True') html += box(lblUpdateLastScanDate, updateLast == 'True');
      var menu = [];
      for (var j = 0; j < jsMenuArr.length; j++) if (jsMenuArr[j] != '') menu.push(esc(jsMenuArr[j]));
      menu.push(esc(lblScanMode), esc(lblPreferences));
      html += '<div class="PreviewMenu">' + esc(lblMenu) + ': ' + menu.join(', ') + '</div>';
      html += '<div class="PreviewButtons"><button type="button" disabled="disabled">' + esc(lblScan) + '</button>'
        + (defaultBtn != '' ? ' <button type="button" disabled="disabled">' + esc(defaultBtn) + '</button>' : '')
        + ' <button type="button" disabled="disabled">' + esc(lblBack) + '</button></div>';
      area.innerHTML = html;
    }
    window.onload = showPreview;
    function ShowFieldSelectionPicker() { window.open('TemplatePicker.aspx', 'TemplatePicker', 'width=800,height=600'); }
    function RemoveSelected() { postGridAction('REMOVESELECTED'); }
    function RemoveAll() { postGridAction('REMOVEALL'); }
    function moveUp() { postGridAction('UP'); }
    function moveDown() { postGridAction('DOWN'); }
    function scanFieldChanged(list) { setPageDirtyCtrl(); }
    function defaultActionChanged(list) { setPageDirtyCtrl(); }
    function templateTypeChanged(list) { setPageDirtyCtrl(); }
    function showCreateNewChanged(box) { document.getElementById('cbCreateNewOnUnknown').disabled = !box.checked; setPageDirtyCtrl(); }
  </script>
</head>
<body>
  <form id="form1" runat="server">
    <input type="hidden" id="gridAction" name="gridAction" value="" />
    <brz:HelpControl ID="helpControl" runat="server" />
    <brz:BreadCrumbControl ID="breadCrumb" runat="server" />
    <brz:PageTitleControl ID="pageTitle" runat="server" />
    <p><asp:Literal ID="literalPageHelp" runat="server" /></p>
    <brz:StatusPanelControl ID="statusPanel" runat="server" />
    <brz:TabHostControl ID="tabHost" runat="server">
      <brz:TabControl ID="tcDesign" runat="server">
        <brz:SectionHeadingControl ID="shcProperties" runat="server" />
        <table>
          <tr><td><asp:Label ID="lblTemplateType" runat="server" /></td><td><asp:DropDownList ID="ddTemplateType" runat="server" /></td></tr>
          <tr><td><asp:Label ID="lblSCanField" runat="server" /></td><td><asp:DropDownList ID="ddScanField" runat="server" /> <asp:CheckBox ID="cbShowAlternateField" runat="server" /></td></tr>
        </table>
        <brz:SectionHeadingControl ID="shcFields" runat="server" />
        <brz:GridControl ID="gridFields" runat="server" OnItemDelete="gridFields_ItemDelete" OnItemUpdate="gridFields_ItemUpdate">
          <GridControlColumns>
            <brz:GridControlColumn ID="gcId" DataField="_Id" Visible="false" />
            <brz:GridControlColumn ID="gcTypeId" DataField="TypeId" Visible="false" />
            <brz:GridControlColumn ID="gcColName" DataField="ShortName" Visible="false" />
            <brz:GridControlColumn ID="gcFieldName" DataField="FieldName" />
            <brz:GridControlColumn ID="gcDataClassAssociationName" DataField="DataClassAssociationName" />
            <brz:GridControlColumn ID="gcDataType" DataField="DataType" />
          </GridControlColumns>
        </brz:GridControl>
        <asp:Label ID="lblMissingFields" runat="server" />
        <brz:SectionHeadingControl ID="shcActions" runat="server" />
        <table>
          <tr><td><asp:Label ID="lblDefaultButton" runat="server" /></td><td><asp:DropDownList ID="ddDefaultButton" runat="server" /></td></tr>
          <tr><td></td><td><asp:CheckBox ID="cbCreateNew" runat="server" /> <asp:CheckBox ID="cbEditResource" runat="server" /> <asp:CheckBox ID="cbViewResource" runat="server" /></td></tr>
        </table>
        <brz:SectionHeadingControl ID="shcOptions" runat="server" />
        <table>
          <tr><td><asp:CheckBox ID="cbResourceName" runat="server" /></td><td><asp:CheckBox ID="cbShowSelection" runat="server" /></td></tr>
          <tr><td><asp:CheckBox ID="cbCreateNewVisible" runat="server" /></td><td><asp:CheckBox ID="cbCreateNewOnUnknown" runat="server" /></td></tr>
          <tr><td><asp:CheckBox ID="cbUpdateLastScanVisible" runat="server" /></td><td><asp:CheckBox ID="cbUpdateLastScan" runat="server" /></td></tr>
        </table>
      </brz:TabControl>
      <brz:TabControl ID="tcPreview" runat="server">
        <brz:SectionHeadingControl ID="shcTemplatePreview" runat="server" />
        <asp:Button ID="btnPreview" runat="server" OnClientClick="showPreview(); return false;" />
        <div id="previewDisabledMsg" runat="server"></div>
        <div id="previewArea" class="Preview"></div>
      </brz:TabControl>
    </brz:TabHostControl>
    <brz:PageConfirmationControl ID="pageConfirmation" runat="server" OnClickApply="pageConfirmation_ClickApply" OnClickCancel="pageConfirmation_ClickCancel" />
    <brz:PageDirtyControl ID="pageDirty" runat="server" />
    <brz:VirtualWindowManagerControl ID="virtualWindowManager" runat="server" />
  </form>
</body>
</html>
