<%@ Page Language="C#" AutoEventWireup="true" Inherits="Solrania.WebUI.CertificateProduce" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8">
    <title>捐款证书</title>
    <link rel="stylesheet" href="/css/certificate.css">
</head>
<body>
    <form id="form1" runat="server">
        <div class="certificate">
            <div id="divLeft" class="cte-left" runat="server"></div>
            <div id="divRight" class="cte-right" runat="server"></div>
        </div>
    </form>
</body>
</html>
