<%@ WebService Language="C#" Class="ValmeVel.Services.DeviceLicenseService" %>
