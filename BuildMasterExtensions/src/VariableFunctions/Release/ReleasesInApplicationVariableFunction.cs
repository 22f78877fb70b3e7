/*
 * Lists release numbers for an application, optionally narrowed to one status. The application
 * comes from ApplicationName or from the BuildMaster context. An empty status or "any" means no
 * filter. Unknown applications and unparseable statuses throw argument exceptions.
 */
using System.Collections;
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Release
{
    [ScriptAlias("ReleasesInApplication")]
    [Description("Gets a list of release numbers in an application, optionally filtered by status.")]
    [Tag("applications")]
    [Tag("releases")]
    public sealed class ReleasesInApplicationVariableFunction : VectorVariableFunction
    {
        [VariableFunctionParameter(0, Optional = true)]
        public string ApplicationName { get; set; }

        [VariableFunctionParameter(1, Optional = true)]
        [Description("active, deployed, cancelled, or any")]
        public string Status { get; set; }

        protected override IEnumerable EvaluateVector(IVariableFunctionContext context)
        {
            var appId = !string.IsNullOrEmpty(this.ApplicationName)
              ? ApplicationCache.GetApplication(this.ApplicationName)?.Application_Id
              : ((context as IBuildMasterContext)?.ApplicationId);

            // The same missing-argument exception covers both a name that cannot be resolved and a
            // context without an application.
            if (appId == null)
                throw new VariableFunctionArgumentMissingException(nameof(ApplicationName));

            string status = null;

            // "any" matches in any letter case. Other values are checked with TryParseName and,
            // when valid, passed to the query unchanged.
            if (!string.IsNullOrEmpty(this.Status) && !string.Equals(this.Status, "any", System.StringComparison.OrdinalIgnoreCase))
            {
                status = this.Status;
                if (ReleaseStatus.TryParseName(status) == null)
                    throw new VariableFunctionArgumentException("Invalid release status", nameof(Status));
            }

            // status stays null unless a valid filter was given. Only release numbers are
            // projected, and the Select runs lazily as the caller enumerates.
            return DB.Releases_GetReleasesSlim(appId, status).Select(r => r.Release_Number);
        }
    }
}
