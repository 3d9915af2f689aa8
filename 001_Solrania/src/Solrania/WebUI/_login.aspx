<%@ Page Language="C#" AutoEventWireup="true" Inherits="Solrania.WebUI.SiteUpload" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>登录</title></head>
<body></body>
</html>
