<%@ WebHandler Language="C#" Class="Brareza.NS.UI.NewItemHandler" %>
