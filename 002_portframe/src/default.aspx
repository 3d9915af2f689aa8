<%@ Page Language="C#" AutoEventWireup="true" Inherits="port_frame._default" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8">
</head>
<body>
    <form id="form1" runat="server">
        <input type="hidden" id="sys_config" runat="server" />
    </form>
</body>
</html>
