/*
 * Receives SOAP calls that carry an optional shared token, turns the posted XML into an agent
 * command and runs it with this service as its host. The host methods give commands the bin path
 * and working directory, a lock kept as a marker file in bin, and an update step that swaps staged
 * files from bin/_tmp into bin. Errors raised by the command come back inside CommandResult, while
 * token and parsing failures leave as SOAP faults.
 */
using System;
using INP = Privobex.Serialization.Persistence;
using System.Xml.Serialization;
using Privobex.BuildMaster.Extensibility.Agents.Soap;
using System.Web.Services;
using System.Web.Services.Protocols;
using Privobex.Serialization;
using Privobex.BuildMaster.Extensibility.Agents;

namespace Privobex.BuildMaster.Web.RemoteAgentWebApplication
{
    /// <summary>
    /// Defines the web service entry point for remote agents.
    /// </summary>
    [WebService(Namespace = "http://vendor.example/webservices/BuildMaster/agentWebService")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public sealed class AgentWebService : WebService, ISoapAgentWebServiceHost, ISoapAgentWebService
    {
        public SecurityTokenSoapHeader SecurityToken { get; set; }

        public ProtocolVersionSoapHeader ProtocolVersion { get; set; }

        [WebMethod(), SoapHeader("SecurityToken", Direction = SoapHeaderDirection.In), SoapHeader("ProtocolVersion", Direction = SoapHeaderDirection.In)]
        public CommandResult ExecuteAgentCommand(string commandXml)
        {
            try
            {
                // The token is checked only when one is configured; an empty or missing setting
                // lets every caller through.
                if (!string.IsNullOrEmpty(AgentConfig.SecurityToken))
                    if (this.SecurityToken == null || this.SecurityToken.Value != AgentConfig.SecurityToken)
                        throw new UnauthorizedClientException();

                SoapAgentCommand command;
                try
                {
                    // Any failure here, including the cast to SoapAgentCommand, is reported as
                    // UnsupportedCommandException carrying the raw XML.
                    command = (SoapAgentCommand)INP.DeserializeFromPersistedObjectXml(commandXml);
                }
                catch (Exception ex)
                {
                    throw new UnsupportedCommandException("The specified command is not supported by this version of the agent. The command was:" + commandXml, ex);
                }

                try
                {
                    // The command is given this service, so it can call back into the host methods
                    // below.
                    var returnValue = command.Execute(this);

                    return new CommandResult
                    {
                        Result = INP.SerializeToBase64String(returnValue)
                    };
                }
                catch (Exception ex)
                {
                    // Errors thrown by the command are returned as a normal result rather than a
                    // fault, which keeps them apart from rejected requests.
                    return new CommandResult(ex);
                }
            }
            catch (Exception ex)
            {
                throw SoapExceptionWrapper.WrapException(ex);
            }
        }

        public void Restart()
        {
            System.IO.File.WriteAllText(System.IO.Path.Combine(this.GetBinPath(), "reset"), "reset");
        }

        public string GetPlatform()
        {
            return string.Empty;
        }

        public string GetBinPath()
        {
            return Server.MapPath("~/bin");
        }

        public string GetBaseWorkingDirectory()
        {
            return AgentConfig.BaseWorkingDirectory;
        }

        public bool IsLocked()
        {
            return System.IO.File.Exists(this.Server.MapPath("~/bin/locked"));
        }

        public void Lock()
        {
            System.IO.File.WriteAllText(this.Server.MapPath("~/bin/locked"), "Locked for update");
        }

        public void Unlock()
        {
            System.IO.File.Delete(this.Server.MapPath("~/bin/locked"));
        }

        public void CommitCoreUpdate()
        {
            var binPath = this.GetBinPath();
            var tempPath = System.IO.Path.Combine(binPath, "_tmp");

            if (!System.IO.Directory.Exists(tempPath))
                throw new InvalidOperationException("Core update not found in " + tempPath);

            foreach (var file in new System.IO.DirectoryInfo(binPath).GetFiles())
            {
                // The locked marker is kept, so the agent stays locked while the new files are
                // moved in.
                if (file.Name != "locked")
                    file.Delete();
            }

            foreach (var file in new System.IO.DirectoryInfo(tempPath).GetFiles())
            {
                // MoveTo throws if a file of that name is still in bin, which the previous loop
                // rules out for every name except locked.
                file.MoveTo(System.IO.Path.Combine(binPath, file.Name));
            }

            // Removing _tmp means a second call throws the not-found error instead of emptying bin
            // again.
            System.IO.Directory.Delete(tempPath, true);
        }
    }
}
