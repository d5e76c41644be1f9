<%@ WebService Language="C#" Class="ValmeVel.Services.Synchronization" %>
