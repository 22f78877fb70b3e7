using System.Web.Services.Protocols;

namespace Privobex.BuildMaster.Extensibility.Agents.Soap
{
    /// <summary>
    /// The SOAP header carrying the token an agent requires (appSettings Agent.SecurityToken).
    /// </summary>
    public sealed class SecurityTokenSoapHeader : SoapHeader
    {
        public string Value { get; set; }
    }
}
