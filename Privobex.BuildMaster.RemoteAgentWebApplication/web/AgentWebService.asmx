<%@ WebService Language="C#" Class="Privobex.BuildMaster.Web.RemoteAgentWebApplication.AgentWebService" %>
