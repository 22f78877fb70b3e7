using System.Web.Services.Protocols;

namespace Privobex.BuildMaster.Extensibility.Agents.Soap
{
    /// <summary>
    /// The SOAP header carrying the version of the agent protocol the server speaks.
    /// </summary>
    public sealed class ProtocolVersionSoapHeader : SoapHeader
    {
        public int Value { get; set; }
    }
}
