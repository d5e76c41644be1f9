<%@ Control Language="C#" Inherits="ValmeVel.Barcode.Web.Controls.GenericPicker" %>
<div class="GenericPicker">
  <asp:Label ID="LabelSummary" runat="server" />
  <asp:CheckBoxList ID="CheckBoxListItems" runat="server" RepeatLayout="Flow" />
</div>
