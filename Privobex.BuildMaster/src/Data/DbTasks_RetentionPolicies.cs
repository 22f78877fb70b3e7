using BlackBox;
using Privobex.Data;
using Privobex.Extensions;
using Privobex.Extensions.PackageSources;
using TableTypes = Privobex.BuildMaster.Data.TableTypes;

namespace Privobex.BuildMaster.Data;
#nullable enable

/// <summary>
/// Provides database access methods for BuildMaster.
/// </summary>
public static partial class DB
{
    /// <summary>
    /// Creates or updates a new retention policy.
    /// </summary>
    /// <returns>Scalar value.</returns>
    public static int? RetentionPolicies_CreateOrUpdateRetentionPolicy(
        string? RetentionPolicy_Name,
        string? PurgeType_Code,
        int? PurgeIn_Application_Id,
        int? PurgeIn_ApplicationGroup_Id,
        YNIndicator? PurgeIn_OnlyDeployedReleases_Indicator,
        YNIndicator? PurgeIn_OnlyRejectedBuilds_Indicator,
        YNIndicator? PurgeOrphanedArtifacts_Indicator,
        string? PurgeIn_Pipeline_Name,
        int? PurgeIn_Environment_Id,
        int? Retention_Count,
        long? Retention_Size,
        int? Retention_Days_Count,
        int? PurgeWindow_Start_Minutes,
        int? PurgeWindow_Duration_Minutes,
        YNIndicator? Active_Indicator,
        int? RetentionPolicy_Id = null
    )
    {
        // Sixteen positional values, many of the same nullable int or indicator type;
        // Retention_Size alone is a long. Name the arguments at call sites, because a swap would
        // still compile.
        return Context.Default.RetentionPolicies_CreateOrUpdateRetentionPolicy(
            RetentionPolicy_Name,
            PurgeType_Code,
            PurgeIn_Application_Id,
            PurgeIn_ApplicationGroup_Id,
            PurgeIn_OnlyDeployedReleases_Indicator,
            PurgeIn_OnlyRejectedBuilds_Indicator,
            PurgeOrphanedArtifacts_Indicator,
            PurgeIn_Pipeline_Name,
            PurgeIn_Environment_Id,
            Retention_Count,
            Retention_Size,
            Retention_Days_Count,
            PurgeWindow_Start_Minutes,
            PurgeWindow_Duration_Minutes,
            Active_Indicator,
            RetentionPolicy_Id
        );
    }
    /// <summary>
    /// Creates or updates a new retention policy.
    /// </summary>
    /// <returns>Scalar value.</returns>
    public static Task<int?> RetentionPolicies_CreateOrUpdateRetentionPolicyAsync(
        string? RetentionPolicy_Name,
        string? PurgeType_Code,
        int? PurgeIn_Application_Id,
        int? PurgeIn_ApplicationGroup_Id,
        YNIndicator? PurgeIn_OnlyDeployedReleases_Indicator,
        YNIndicator? PurgeIn_OnlyRejectedBuilds_Indicator,
        YNIndicator? PurgeOrphanedArtifacts_Indicator,
        string? PurgeIn_Pipeline_Name,
        int? PurgeIn_Environment_Id,
        int? Retention_Count,
        long? Retention_Size,
        int? Retention_Days_Count,
        int? PurgeWindow_Start_Minutes,
        int? PurgeWindow_Duration_Minutes,
        YNIndicator? Active_Indicator,
        int? RetentionPolicy_Id = null
    )
    {
        // Argument order must stay the same as in the synchronous overload; RetentionPolicy_Id
        // defaults to null, which means no existing policy is named.
        return Context.Default.RetentionPolicies_CreateOrUpdateRetentionPolicyAsync(
            RetentionPolicy_Name,
            PurgeType_Code,
            PurgeIn_Application_Id,
            PurgeIn_ApplicationGroup_Id,
            PurgeIn_OnlyDeployedReleases_Indicator,
            PurgeIn_OnlyRejectedBuilds_Indicator,
            PurgeOrphanedArtifacts_Indicator,
            PurgeIn_Pipeline_Name,
            PurgeIn_Environment_Id,
            Retention_Count,
            Retention_Size,
            Retention_Days_Count,
            PurgeWindow_Start_Minutes,
            PurgeWindow_Duration_Minutes,
            Active_Indicator,
            RetentionPolicy_Id
        );
    }

    /// <summary>
    /// Deletes a retention policy.
    /// </summary>
    public static void RetentionPolicies_DeleteRetentionPolicy(
        int? RetentionPolicy_Id
    )
    {
        Context.Default.RetentionPolicies_DeleteRetentionPolicy(
            RetentionPolicy_Id
        );
    }
    /// <summary>
    /// Deletes a retention policy.
    /// </summary>
    public static Task RetentionPolicies_DeleteRetentionPolicyAsync(
        int? RetentionPolicy_Id
    )
    {
        return Context.Default.RetentionPolicies_DeleteRetentionPolicyAsync(
            RetentionPolicy_Id
        );
    }

    /// <summary>
    /// Gets artifacts to be deleted by a retention policy.
    /// </summary>
    /// <returns>Return value is a collection of BuildArtifacts_Extended records.</returns>
    public static IList<Tables.BuildArtifacts_Extended> RetentionPolicies_GetArtifactsToPurge(
        int? RetentionPolicy_Id
    )
    {
        // Reading the purge candidates does not delete anything; the deletion has to be done by
        // the caller.
        return Context.Default.RetentionPolicies_GetArtifactsToPurge(
            RetentionPolicy_Id
        )
        .ToList();
    }
    /// <summary>
    /// Gets artifacts to be deleted by a retention policy.
    /// </summary>
    /// <returns>Return value is a collection of BuildArtifacts_Extended records.</returns>
    public static Task<IList<Tables.BuildArtifacts_Extended>> RetentionPolicies_GetArtifactsToPurgeAsync(
        int? RetentionPolicy_Id
    )
    {
        return Context.Default.RetentionPolicies_GetArtifactsToPurgeAsync(
            RetentionPolicy_Id
        );
    }

    /// <summary>
    /// Gets builds to be deleted by a retention policy.
    /// </summary>
    /// <returns>Return value is a collection of Builds_Extended records.</returns>
    public static IList<Tables.Builds_Extended> RetentionPolicies_GetBuildsToPurge(
        int? RetentionPolicy_Id
    )
    {
        // The build list is fully read with ToList before it is returned, so callers can delete
        // the builds while going through the list.
        return Context.Default.RetentionPolicies_GetBuildsToPurge(
            RetentionPolicy_Id
        )
        .ToList();
    }
    /// <summary>
    /// Gets builds to be deleted by a retention policy.
    /// </summary>
    /// <returns>Return value is a collection of Builds_Extended records.</returns>
    public static Task<IList<Tables.Builds_Extended>> RetentionPolicies_GetBuildsToPurgeAsync(
        int? RetentionPolicy_Id
    )
    {
        return Context.Default.RetentionPolicies_GetBuildsToPurgeAsync(
            RetentionPolicy_Id
        );
    }

    /// <summary>
    /// Gets builds to be deleted by a retention policy.
    /// </summary>
    /// <returns>Return value is a collection of Builds_Extended records.</returns>
    public static IList<Tables.Builds_Extended> RetentionPolicies_GetBuildsWithLogsToPurge(
        int? RetentionPolicy_Id
    )
    {
        // Uses a different procedure from GetBuildsToPurge but returns the same Builds_Extended
        // rows.
        return Context.Default.RetentionPolicies_GetBuildsWithLogsToPurge(
            RetentionPolicy_Id
        )
        .ToList();
    }
}
