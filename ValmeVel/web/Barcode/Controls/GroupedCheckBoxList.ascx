<%@ Control Language="C#" Inherits="ValmeVel.Barcode.Web.Controls.GroupedCheckBoxList" %>
<asp:Label ID="LabelGroupHeader" runat="server" />
<asp:Button ID="LinkButtonCheckAll" runat="server" OnClick="LinkButtonCheckAll_Click" />
<asp:Button ID="LinkButtonUncheckAll" runat="server" OnClick="LinkButtonUncheckAll_Click" />
<asp:CheckBoxList ID="CheckBoxListGroup" runat="server" AutoPostBack="true" OnSelectedIndexChanged="CheckBoxListGroup_SelectedIndexChanged" />
