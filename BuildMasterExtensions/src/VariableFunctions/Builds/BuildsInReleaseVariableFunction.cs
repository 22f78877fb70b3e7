/*
 * Returns the build numbers in one release of an application, optionally narrowed by build status
 * and by the furthest pipeline stage a build has reached. Application and release come from the
 * arguments or else from the BuildMaster context. Status is validated before the query, and the
 * stage filter is applied in memory to the query's results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;
using Privobex.ExecutionEngine;
using Privobex.Diagnostics;
using System.Data;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Builds
{
    [ScriptAlias("BuildsInRelease")]
    [Description("Gets a list of builds in a release, optionally filtered by status and pipeline stage.")]
    [Tag("builds")]
    [Tag("releases")]
    public sealed class BuildsInReleaseVariableFunction : VectorVariableFunction
    {
        [VariableFunctionParameter(0, Optional = true)]
        public string ReleaseNumber { get; set; }
        [VariableFunctionParameter(1, Optional = true)]
        public string ApplicationName { get; set; }
        [VariableFunctionParameter(2, Optional = true)]
        [Description("active, deployed, rejected, or any")]
        public string Status { get; set; }
        [VariableFunctionParameter(3, Optional = true)]
        public string PipelineStage { get; set; }

        protected override IEnumerable EvaluateVector(IVariableFunctionContext context)
        {
            var bmContext = context as IBuildMasterContext;

            int? applicationId = null;

            // An appName with no matching application and a missing context application both end
            // in a missing-argument error for ApplicationName.
            var appId = (string.IsNullOrEmpty(this.ApplicationName)) ? bmContext?.ApplicationId : ApplicationCache.GetApplication(this.ApplicationName)?.Application_Id; 

            if (appId == null)
                throw new VariableFunctionArgumentMissingException(nameof(this.ApplicationName));
            else
                applicationId = appId;

            // If neither the argument nor the context release supplies a number, it is rejected
            // before any build query runs.
            var releaseNumber = AH.CoalesceString(this.ReleaseNumber, DB.Releases_GetReleaseSlimById(bmContext.ReleaseId)?.Release_Number);
            if (string.IsNullOrEmpty(releaseNumber))
                throw new VariableFunctionArgumentMissingException(nameof(this.ReleaseNumber));

            string status = null;
            // An empty status, or "any" in any letter case, leaves status null, so the query is
            // not narrowed by status. Any other value must parse as a BuildStatus name.
            if (!string.IsNullOrEmpty(this.Status) && !string.Equals(this.Status, "any", StringComparison.OrdinalIgnoreCase))
            {
                status = this.Status;
                if (BuildStatus.TryParseName(status) == null)
                    throw new VariableFunctionArgumentException("Invalid build status", nameof(this.Status));
            }

            // Stage names are compared case-insensitively against Furthest_PipelineStage_Name. The
            // result is a lazy sequence, so the filter runs when the caller enumerates it.
            return DB.Builds_GetBuilds(applicationId, releaseNumber, status, null).Where(b => string.IsNullOrEmpty(this.PipelineStage) || string.Equals(this.PipelineStage, b.Furthest_PipelineStage_Name, StringComparison.OrdinalIgnoreCase)).Select(b => b.Build_Number);
        }
    }
}
