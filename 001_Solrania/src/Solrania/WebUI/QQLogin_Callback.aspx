<%@ Page Language="C#" AutoEventWireup="true" Inherits="Solrania.WebUI.QQSignCallback" %>
