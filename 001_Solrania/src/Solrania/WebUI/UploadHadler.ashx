<%@ WebHandler Language="C#" Class="WebApplication4.Upload" %>
