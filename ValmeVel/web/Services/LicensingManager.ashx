<%@ WebHandler Language="C#" Class="ValmeVel.Services.LicensingManager" %>
