<%@ WebHandler Language="C#" Class="ValmeVel.Barcode.Web.AjaxActionHandler" %>
