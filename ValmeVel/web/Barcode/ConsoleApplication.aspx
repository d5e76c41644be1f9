<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.ConsoleApplication" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Barcode Client</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
  <script type="text/javascript">
    // The client control is an ActiveX control: a browser that cannot host it leaves the object
    // empty, and the page says how to install the client.
    function checkClientControl() {
      var control = document.getElementById('Barcoder');
      var installed = false;
      try { installed = control != null && typeof control.Server !== 'undefined'; } catch (e) { installed = false; }
      document.getElementById('clientMissing').style.display = installed ? 'none' : 'block';
    }
    window.onload = checkClientControl;
  </script>
</head>
<body>
  <form id="form1" runat="server">
    <brz:HelpControl ID="helpControl" runat="server" />
    <brz:BreadCrumbControl ID="BreadCrumbControl1" runat="server" />
    <brz:PageTitleControl ID="PageTitleControl1" runat="server" />
    <brz:StatusPanelControl ID="statusPanel" runat="server" />
    <div class="ClientHost">
      <object id="Barcoder" classid="clsid:3c9465d8-a714-40e2-9c23-17049fc0166c"
              codebase="../Install/Barcoder.cab#version=<%= GetVersionWithComma() %>" width="260" height="340">
        <param name="Server" value="<%= Request.Url.GetLeftPart(UriPartial.Authority) + ResolveUrl("~/Synchronization.asmx") %>" />
        <param name="UserName" value="<%= SafeUserName() %>" />
        <param name="Culture" value="<%= ControlCulture %>" />
        <param name="SecureMode" value="<%= Request.IsSecureConnection %>" />
      </object>
      <div id="clientMissing" class="StatusPanel">
        <div><%= GetStringInstallABMFromResource("sInstallMsg") %> <a href="InstallABM.aspx"><%= GetStringInstallABMFromResource("sInstallLink") %></a></div>
      </div>
    </div>
    <p>Control culture: <span id="controlCulture"><%= ControlCulture %></span></p>
  </form>
</body>
</html>
