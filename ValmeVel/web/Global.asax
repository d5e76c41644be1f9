<%@ Application Language="C#" Inherits="ValmeVel.Global" %>
