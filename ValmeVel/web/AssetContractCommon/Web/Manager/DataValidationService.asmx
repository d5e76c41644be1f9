<%@ WebService Language="C#" Class="ValmeVel.AssetContractCommon.Web.Manager.DataValidationService" %>
