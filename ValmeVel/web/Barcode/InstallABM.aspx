<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.InstallABM" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Install Barcode Client</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
  <script type="text/javascript">
    var needsVersionCheck = <%= NeedsVersionCheck() %>;
    // The installer package runs on the computer; once it finishes, the page posts back so that
    // the server remembers that the browser must restart.
    function installClient() {
      window.location.href = '../Install/Barcoder.msi';
      __doPostBack('', 'ABMInstalled');
    }
    function clearInstallFlag() { __doPostBack('', 'ABMInstallClrFlag'); }
    window.onload = function () { document.getElementById('installMessage').innerHTML = needsVersionCheck ? sInstallMsg : sNeedsRestart; };
  </script>
</head>
<body>
  <form id="form1" runat="server">
    <brz:HelpControl ID="helpControl" runat="server" />
    <brz:BreadCrumbControl ID="BreadCrumbControl1" runat="server" />
    <brz:PageTitleControl ID="PageTitleControl1" runat="server" />
    <p id="installMessage"></p>
    <p><asp:Label ID="AlreadyInstalledLabel" runat="server" /></p>
    <input type="button" value="Install" onclick="installClient();" />
    <input type="button" value="Done" onclick="clearInstallFlag();" />
    <a href="javascript:__doPostBack('','')" style="display:none">.</a>
  </form>
</body>
</html>
