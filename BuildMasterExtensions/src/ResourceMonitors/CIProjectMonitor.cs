/*
 * Keeps a stored list of CI builds per project and reports, for each build scope, one qualifying
 * build as the monitor's current state. SyncCIProjectAsync pulls builds from the CI server into
 * the database and records the sync time and any error on the project resource.
 * GetCurrentStatesAsync later reads those stored rows and keeps, per scope, the first that passes
 * the optional status list and variable filters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.TableTypes;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility.CIServers;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.ResourceMonitors;
using Privobex.Serialization;
using Privobex.Web;
using static Privobex.BuildMaster.Data.DB;

namespace Privobex.BuildMaster.Extensibility.ResourceMonitors;

[DisplayName("CI Project Monitor")]
[Description("Monitors a CI project for new builds")]
[CustomEditor(typeof(CIProjectMonitorEditor))]
public sealed class CIProjectMonitor : ResourceMonitor<CILatestBuildState, CIProject>
{
    [Persistent]
    public string[] StatusNames { get; set; }
    [Persistent]
    public string[] VariableFilters { get; set; }

    /// <summary>
    /// Every build is read into memory before the database is written, so a failure partway through
    /// the CI server's listing stores no builds.
    /// </summary>
    public static async Task SyncCIProjectAsync(CIProject project, Privobex.BuildMaster.Data.Tables.SecureResources projectInfo, ILogSink log, CancellationToken cancellationToken)
    {
        using var db = new Context();

        var builds = new List<CIServerBuildEntry>();
        try
        {
            log?.LogDebug("Getting latest builds from \"" + project.ProjectId + "\"...");
            await foreach (var build in project.GetBuildsAsync(new CredentialResolutionContext(projectInfo.Application_Id), cancellationToken).ConfigureAwait(false))
            {
                log?.LogDebug(build.Id + ": " + build.Status);
                builds.Add(ToTableType(build));
            }
        }
        catch (Exception ex)
        {
            // On failure the error text and time are saved to the project resource outside any
            // transaction, and then the original exception is rethrown.
            project.LastSyncError = ex.Message;
            project.LastSync = DateTime.UtcNow;
            await db.SecureResources_CreateOrUpdateSecureResourceAsync(projectInfo.SecureResource_Name, projectInfo.SecureResource_Description, projectInfo.Application_Id, projectInfo.ResourceType_Code, project.SerializeToPersistedObjectXml(), projectInfo.Credential_Name, projectInfo.SecureResource_Id);
            throw;
        }

        // The build rows and the project's cleared error and new sync time are written in one
        // transaction, so they commit together.
        db.BeginTransaction();

        await db.CIServerBuilds_EnsureBuildsAsync(projectInfo.SecureResource_Id, builds).ConfigureAwait(false);
            
        project.LastSyncError = null;
        project.LastSync = DateTime.UtcNow;
        await db.SecureResources_CreateOrUpdateSecureResourceAsync(projectInfo.SecureResource_Name, projectInfo.SecureResource_Description, projectInfo.Application_Id, projectInfo.ResourceType_Code, project.SerializeToPersistedObjectXml(), projectInfo.Credential_Name, projectInfo.SecureResource_Id);
        db.CommitTransaction();
    }
    /// <summary>
    /// Returns at most one state per scope, keyed case-insensitively by scope text; a scope with no
    /// build that passes the filters is left out.
    /// </summary>
    public override async Task<IReadOnlyDictionary<string, ResourceMonitorState>> GetCurrentStatesAsync(IResourceMonitorContext _context, CancellationToken cancellationToken)
    {
        var context = (BuildMasterResourceMonitorContext)_context;
        var dic = new Dictionary<string, ResourceMonitorState>(StringComparer.OrdinalIgnoreCase);

        // Reads the stored build rows for this resource, which SyncCIProjectAsync writes, rather
        // than querying the CI server.
        var builds = await DB.CIServerBuilds_GetBuildsAsync(context.Model.ResourceInfo.SecureResource_Id, 10);

        foreach (var item in builds)
        {
            var scope = item.Scope_Text;
            ResourceMonitorState state = new CILatestBuildState(item);

            // A scope is taken by the first build that passes. A build that fails the filters does
            // not claim its scope, so the next build in that scope is tried.
            if (!dic.ContainsKey(scope))
            {
                var buildState = (CILatestBuildState)state;
                if (buildState.BuildInfo == null)
                    throw new InvalidOperationException("BuildInfo is missing.");

                // A null or empty status list accepts every status; otherwise the build's status
                // must match an entry, ignoring case, so [SUCCESS] accepts "success".
                if (StatusNames?.Length > 0)
                {
                    context.LogDebug("Verifying required status (" + string.Join(", ", this.StatusNames) + ") ...");
                    if (!StatusNames.Contains(buildState.BuildInfo.Status_Text, StringComparer.OrdinalIgnoreCase))
                    {
                        context.LogDebug("Build's status (" + buildState.BuildInfo.Status_Text + ") does not meet the requirement.");
                        continue;
                    }
                }
                if (VariableFilters?.Length > 0)
                {
                    var project = (CIProject)context.Model.Resource;
                    context.LogDebug("Querying for Build Variable Values...");
                    // Variables are fetched from the CI server for each candidate build, only when
                    // filters exist, and are keyed case-insensitively by name.
                    var variables = await project.GetBuildVariablesAsync(buildState.BuildId, context, cancellationToken)
                        .ToDictionaryAsync(k => k.Key, k => k.Value, StringComparer.OrdinalIgnoreCase, cancellationToken);

                    bool valuesMatch = true;
                    foreach (var variableCheck in VariableFilters)
                    {
                        // Each filter is split at its first '=': "a=b=c" gives name a and value
                        // b=c. A filter with no value, such as "a" or "a=", expects "*", and "="
                        // alone yields no parts and is skipped.
                        var parts = variableCheck.Split(['='], 2, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length == 0)
                            continue;

                        var variable = parts[0];
                        var expectedValue = parts.Length == 1 ? "*" : parts[1];

                        // A missing variable fails the build at once, whatever value the filter
                        // expects.
                        if (!variables.TryGetValue(variable, out var actual))
                        {
                            this.LogDebug($"A required variable named \"{variable}\" was not found.");
                            valuesMatch = false;
                            break;
                        }
                        if (actual == "*")
                            continue;
                        // A trailing '*' makes a prefix match: "rel*" accepts "Release-1". A lone
                        // "*" trims to an empty prefix, so any value passes.
                        if (expectedValue.EndsWith('*') && actual.StartsWith(expectedValue.TrimEnd('*'), StringComparison.OrdinalIgnoreCase))
                            continue;
                        if (expectedValue.Equals(actual, StringComparison.OrdinalIgnoreCase))
                            continue;

                        this.LogDebug($"The required variable \"{variable}\" does not have the required value (\"{expectedValue}\"). Value is \"{actual}\".");
                        valuesMatch = false;
                        break;
                    }
                    if (!valuesMatch)
                        continue;
                }

                dic.Add(scope, state);
            }
        }
        return dic;
    }

    /// <summary>
    /// With StatusNames [SUCCESS] and VariableFilters [a=1], the result is Monitoring builds with
    /// SUCCESS status and variables matching filter "a=1". With neither set, it is Monitoring
    /// builds with any status.
    /// </summary>
    public override RichDescription GetDescription()
    {
        var statuses = this.StatusNames?.Length > 0 ? string.Join(", ", this.StatusNames) : "any";
        var variables = this.VariableFilters?.Length > 0 ? " and variables matching filter \"" + string.Join(", ", this.VariableFilters) + "\"" : "";

        return new RichDescription("Monitoring builds with " + statuses + " status" + variables);
    }

    /// <summary>
    /// Maps a CI server build to a table row; new rows carry no link to an imported build.
    /// </summary>
    internal static CIServerBuildEntry ToTableType(CIBuildInfo b) => new()
    {
        CIBuild_Date = b.Date,
        CIBuild_Id = b.Id,
        CIBuild_Number = b.Number,
        CIBuild_Url = b.Url,
        Scope_Text = b.Scope,
        Status_Text = b.Status,
        LastImported_Build_Id = null
    };
}
