<%@ Page Language="C#" AutoEventWireup="true" Inherits="Solrania.WebUI.login" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>登录</title></head>
<body>
    <form id="form1" runat="server">
        <input type="hidden" id="orgId" runat="server" />
    </form>
</body>
</html>
