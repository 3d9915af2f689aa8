<%@ WebHandler Language="C#" Class="PC.Controller" %>
