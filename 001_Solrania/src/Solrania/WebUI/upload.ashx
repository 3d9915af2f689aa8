<%@ WebHandler Language="C#" Class="Solrania.WebUI.upload" %>
