<%@ Page Language="C#" AutoEventWireup="true" Inherits="Solrania.WebUI._default" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>首页</title></head>
<body></body>
</html>
