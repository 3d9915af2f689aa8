<%@ WebHandler Language="C#" Class="Solrania.WebUI.DownFile" %>
