<%@ Page Language="C#" Inherits="ValmeVel.Barcode.Web.BatchSummaryWebPart" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Batch Summary</title>
  <link rel="stylesheet" type="text/css" href="~/console.css" runat="server" />
</head>
<body>
  <form id="form1" runat="server">
    <brz:HelpControl ID="helpControl" runat="server" />
    <!-- The uploads waiting for verification, as the resource uploads page shows them in a web part. -->
    <iframe src="ResourceUploads.aspx?webpart=1" width="100%" height="400" frameborder="0"></iframe>
  </form>
</body>
</html>
