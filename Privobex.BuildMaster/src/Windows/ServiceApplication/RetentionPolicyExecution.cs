using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Execution;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Windows.ServiceApplication;

/// <summary>
/// Runs a retention policy (a retention policy execution, queued by its runner or "Run Retention Now"): purges
/// the builds, build execution logs, artifacts or releases the policy reaches; a simulation only logs them.
/// </summary>
public static class RetentionPolicyExecution
{
    public static Task<string> ExecuteAsync(int? retentionPolicyId, bool simulation, ScopedExecutionLog log, CancellationToken cancellationToken)
    {
        var policy = DB.RetentionPolicies_GetRetentionPolicy(retentionPolicyId);
        if (policy == null)
        {
            log.LogError($"Retention policy #{retentionPolicyId} was not found.");
            return Task.FromResult("E");
        }

        log.LogInformation($"Running retention policy \"{policy.RetentionPolicy_Name}\"{(simulation ? " as a simulation (nothing is purged)" : string.Empty)}...");
        var verbose = BuildMasterConfig.Retention.VerboseLoggingEnabled;
        int count = 0;
        void Purge(string description, Action purge)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (verbose || simulation)
                log.LogInformation((simulation ? "Would purge " : "Purging ") + description + ".");
            if (!simulation)
                purge();
            count++;
        }

        switch (policy.PurgeType_Code)
        {
            case "B":
                foreach (var build in DB.RetentionPolicies_GetBuildsToPurge(policy.RetentionPolicy_Id))
                    Purge($"build {build.Build_Number} of {build.Application_Name} {build.Release_Number}", () => DB.Builds_PurgeBuildData(build.Build_Id));
                break;
            case "L":
                foreach (var build in DB.RetentionPolicies_GetBuildsWithLogsToPurge(policy.RetentionPolicy_Id))
                    Purge($"the execution logs of build {build.Build_Number} of {build.Application_Name} {build.Release_Number}", () => DB.Builds_PurgeExecutionLogs(build.Build_Id, null, null, null));
                break;
            case "A":
                foreach (var artifact in DB.RetentionPolicies_GetArtifactsToPurge(policy.RetentionPolicy_Id))
                    Purge($"artifact {artifact.Artifact_Name} of build {artifact.Build_Number} of {artifact.Application_Name} {artifact.Release_Number}", () => DB.AdminEdit_PurgeArtifact(artifact.Build_Id, artifact.Artifact_Name));
                break;
            case "R":
                foreach (var release in DB.RetentionPolicies_GetReleasesToPurge(policy.RetentionPolicy_Id))
                    Purge($"release {release.Release_Number} of {release.Application_Name}", () => DB.Releases_PurgeReleaseData(release.Application_Id, release.Release_Number));
                break;
            default:
                log.LogError($"Retention policy \"{policy.RetentionPolicy_Name}\" has an unknown purge type \"{policy.PurgeType_Code}\".");
                return Task.FromResult("E");
        }

        log.LogInformation($"{count} item(s) {(simulation ? "would be" : "were")} purged.");
        return Task.FromResult("S");
    }
}
