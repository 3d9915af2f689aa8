<%@ WebHandler Language="C#" Class="Solrania.WebUI.LevelUp" %>
