<%@ Application Language="C#" Inherits="Privobex.BuildMaster.Web.RemoteAgentWebApplication.Global" %>
