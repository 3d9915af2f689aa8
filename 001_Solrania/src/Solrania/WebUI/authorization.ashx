<%@ WebHandler Language="C#" Class="Solrania.WebUI.authorization" %>
