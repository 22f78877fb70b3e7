/*
 * Serves a SOAP service at /api/soap by deriving from the library's SoapServiceHandlerBase and
 * passing it the name "Privobex.BuildMaster".
 */
using Privobex.Web.Handlers.Api;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api
{
    [RegexUrl("/api/soap", ".*")]
    internal sealed class BuildMasterSoapApiHandler : SoapServiceHandlerBase
    {
        public BuildMasterSoapApiHandler()
            : base("Privobex.BuildMaster")
        {
        }
    }
}
