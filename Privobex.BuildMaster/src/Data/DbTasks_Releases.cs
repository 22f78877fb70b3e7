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
    /// Cancels a release.
    /// </summary>
    public static void Releases_CancelRelease(
        int? Application_Id,
        string? Release_Number,
        string? CancelledReason_Text
    )
    {
        // The release is found by application and release number rather than by Release_Id, so
        // both must be given to pick a single release.
        Context.Default.Releases_CancelRelease(
            Application_Id,
            Release_Number,
            CancelledReason_Text
        );
    }
    /// <summary>
    /// Cancels a release.
    /// </summary>
    public static Task Releases_CancelReleaseAsync(
        int? Application_Id,
        string? Release_Number,
        string? CancelledReason_Text
    )
    {
        return Context.Default.Releases_CancelReleaseAsync(
            Application_Id,
            Release_Number,
            CancelledReason_Text
        );
    }

    /// <summary>
    /// Creates a new release or makes incremental updates to an existing release.
    /// </summary>
    public static void Releases_CreateOrUpdateRelease(
        int? Application_Id,
        string? Release_Number,
        string? Pipeline_Name,
        string? Release_Name
    )
    {
        // The same call either inserts or updates, depending on whether the application and
        // release number already match a release, so callers must not assume it only creates.
        Context.Default.Releases_CreateOrUpdateRelease(
            Application_Id,
            Release_Number,
            Pipeline_Name,
            Release_Name
        );
    }
    /// <summary>
    /// Creates a new release or makes incremental updates to an existing release.
    /// </summary>
    public static Task Releases_CreateOrUpdateReleaseAsync(
        int? Application_Id,
        string? Release_Number,
        string? Pipeline_Name,
        string? Release_Name
    )
    {
        return Context.Default.Releases_CreateOrUpdateReleaseAsync(
            Application_Id,
            Release_Number,
            Pipeline_Name,
            Release_Name
        );
    }

    /// <summary>
    /// Creates or updates a release note.
    /// </summary>
    /// <returns>Scalar value.</returns>
    public static int? Releases_CreateOrUpdateReleaseNote(
        int? Release_Id,
        string? Notes_Text,
        int? Build_Id = null,
        int? ReleaseNote_Sequence = null
    )
    {
        // The returned scalar is nullable and is passed back unchanged; callers must handle null
        // before treating it as an identifier.
        return Context.Default.Releases_CreateOrUpdateReleaseNote(
            Release_Id,
            Notes_Text,
            Build_Id,
            ReleaseNote_Sequence
        );
    }
    /// <summary>
    /// Creates or updates a release note.
    /// </summary>
    /// <returns>Scalar value.</returns>
    public static Task<int?> Releases_CreateOrUpdateReleaseNoteAsync(
        int? Release_Id,
        string? Notes_Text,
        int? Build_Id = null,
        int? ReleaseNote_Sequence = null
    )
    {
        // Async twin of the note upsert; Build_Id and ReleaseNote_Sequence default to null, the
        // same as in the synchronous form.
        return Context.Default.Releases_CreateOrUpdateReleaseNoteAsync(
            Release_Id,
            Notes_Text,
            Build_Id,
            ReleaseNote_Sequence
        );
    }

    /// <summary>
    /// Creates or updates a release target date.
    /// </summary>
    /// <returns>Scalar value.</returns>
    public static int? Releases_CreateOrUpdateReleaseTargetDate(
        int? Release_Id,
        string? Target_Name,
        DateTime? Start_Date,
        DateTime? End_Date,
        int? ReleaseTargetDate_Id = null
    )
    {
        // Leaving ReleaseTargetDate_Id null is how a caller asks for a new row, since it is the
        // only argument that names an existing target date.
        return Context.Default.Releases_CreateOrUpdateReleaseTargetDate(
            Release_Id,
            Target_Name,
            Start_Date,
            End_Date,
            ReleaseTargetDate_Id
        );
    }
    /// <summary>
    /// Creates or updates a release target date.
    /// </summary>
    /// <returns>Scalar value.</returns>
    public static Task<int?> Releases_CreateOrUpdateReleaseTargetDateAsync(
        int? Release_Id,
        string? Target_Name,
        DateTime? Start_Date,
        DateTime? End_Date,
        int? ReleaseTargetDate_Id = null
    )
    {
        // Both dates are passed as given; nothing here checks that Start_Date comes before
        // End_Date.
        return Context.Default.Releases_CreateOrUpdateReleaseTargetDateAsync(
            Release_Id,
            Target_Name,
            Start_Date,
            End_Date,
            ReleaseTargetDate_Id
        );
    }

    /// <summary>
    /// Deletes a release note.
    /// </summary>
    public static void Releases_DeleteReleaseNote(
        int? Release_Id,
        int? ReleaseNote_Sequence
    )
    {
        // A note is addressed by release plus sequence number, not by its own id, so both values
        // are needed to pick it.
        Context.Default.Releases_DeleteReleaseNote(
            Release_Id,
            ReleaseNote_Sequence
        );
    }
    /// <summary>
    /// Deletes a release note.
    /// </summary>
    public static Task Releases_DeleteReleaseNoteAsync(
        int? Release_Id,
        int? ReleaseNote_Sequence
    )
    {
        return Context.Default.Releases_DeleteReleaseNoteAsync(
            Release_Id,
            ReleaseNote_Sequence
        );
    }

    /// <summary>
    /// Deletes a release target date.
    /// </summary>
    public static void Releases_DeleteReleaseTargetDate(
        int? ReleaseTargetDate_Id
    )
    {
        // Only the target date id is sent; the owning release is not checked at this layer.
        Context.Default.Releases_DeleteReleaseTargetDate(
            ReleaseTargetDate_Id
        );
    }
    /// <summary>
    /// Deletes a release target date.
    /// </summary>
    public static Task Releases_DeleteReleaseTargetDateAsync(
        int? ReleaseTargetDate_Id
    )
    {
        return Context.Default.Releases_DeleteReleaseTargetDateAsync(
            ReleaseTargetDate_Id
        );
    }

    /// <summary>
    /// Used by BuildMaster UI and API.
    /// </summary>
    /// <returns>Return value is the output parameters of the stored procedure.</returns>
    public static Outputs.Releases_GetRelease Releases_GetRelease(
        int? Application_Id,
        string? Release_Number
    )
    {
        // The result holds the procedure's output parameters instead of a row set, so nothing is
        // materialized with ToList here.
        return Context.Default.Releases_GetRelease(
            Application_Id,
            Release_Number
        );
    }
    /// <summary>
    /// Used by BuildMaster UI and API.
    /// </summary>
    /// <returns>Return value is the output parameters of the stored procedure.</returns>
    public static Task<Outputs.Releases_GetRelease> Releases_GetReleaseAsync(
        int? Application_Id,
        string? Release_Number
    )
    {
        return Context.Default.Releases_GetReleaseAsync(
            Application_Id,
            Release_Number
        );
    }

    /// <summary>
    /// Gets a release by its release_id.
    /// </summary>
    public static Tables.Releases_Extended? Releases_GetReleaseById(
        int? Release_Id
    )
    {
        // The return type is nullable, so a caller must handle a missing release rather than
        // expect an exception.
        return Context.Default.Releases_GetReleaseById(
            Release_Id
        );
    }
    /// <summary>
    /// Gets a release by its release_id.
    /// </summary>
    public static Task<Tables.Releases_Extended?> Releases_GetReleaseByIdAsync(
        int? Release_Id
    )
    {
        return Context.Default.Releases_GetReleaseByIdAsync(
            Release_Id
        );
    }

    /// <summary>
    /// Gets the values of a release note by its sequence number within a release (or related build).
    /// </summary>
    public static Tables.ReleaseNotes_Extended? Releases_GetReleaseNote(
        int? Release_Id,
        int? ReleaseNote_Sequence
    )
    {
        // Nullable result: a sequence with no matching note gives null at the type level.
        return Context.Default.Releases_GetReleaseNote(
            Release_Id,
            ReleaseNote_Sequence
        );
    }
    /// <summary>
    /// Gets the values of a release note by its sequence number within a release (or related build).
    /// </summary>
    public static Task<Tables.ReleaseNotes_Extended?> Releases_GetReleaseNoteAsync(
        int? Release_Id,
        int? ReleaseNote_Sequence
    )
    {
        return Context.Default.Releases_GetReleaseNoteAsync(
            Release_Id,
            ReleaseNote_Sequence
        );
    }

    /// <summary>
    /// Gets all release notes for a release.
    /// </summary>
    /// <returns>Return value is a collection of ReleaseNotes_Extended records.</returns>
    public static IList<Tables.ReleaseNotes_Extended> Releases_GetReleaseNotes(
        int? Release_Id,
        int? Build_Id = null
    )
    {
        // Build_Id defaults to null, so the filter is optional; how the procedure treats null is
        // decided in the database.
        return Context.Default.Releases_GetReleaseNotes(
            Release_Id,
            Build_Id
        )
        .ToList();
    }
    /// <summary>
    /// Gets all release notes for a release.
    /// </summary>
    /// <returns>Return value is a collection of ReleaseNotes_Extended records.</returns>
    public static Task<IList<Tables.ReleaseNotes_Extended>> Releases_GetReleaseNotesAsync(
        int? Release_Id,
        int? Build_Id = null
    )
    {
        return Context.Default.Releases_GetReleaseNotesAsync(
            Release_Id,
            Build_Id
        );
    }

    /// <summary>
    /// Gets the most recent releases for a particular application.
    /// </summary>
    /// <returns>Return value is a collection of Releases_Extended records.</returns>
    public static IList<Tables.Releases_Extended> Releases_GetReleases(
        int? Application_Id,
        string? ReleaseStatus_Name = null,
        string? Pipeline_Name = null,
        int? Release_Count = null
    )
    {
        // Release_Count is optional; any limit on the number of rows is applied by the procedure,
        // not in this code.
        return Context.Default.Releases_GetReleases(
            Application_Id,
            ReleaseStatus_Name,
            Pipeline_Name,
            Release_Count
        )
        .ToList();
    }
    /// <summary>
    /// Gets the most recent releases for a particular application.
    /// </summary>
    /// <returns>Return value is a collection of Releases_Extended records.</returns>
    public static Task<IList<Tables.Releases_Extended>> Releases_GetReleasesAsync(
        int? Application_Id,
        string? ReleaseStatus_Name = null,
        string? Pipeline_Name = null,
        int? Release_Count = null
    )
    {
        return Context.Default.Releases_GetReleasesAsync(
            Application_Id,
            ReleaseStatus_Name,
            Pipeline_Name,
            Release_Count
        );
    }

    /// <summary>
    /// Gets the a release slim.
    /// </summary>
    public static Tables.Releases_Slim? Releases_GetReleaseSlim(
        int? Application_Id,
        string? Release_Number
    )
    {
        // Looks up a release by application and number, like Releases_GetRelease, but returns a
        // Releases_Slim row, which may be null.
        return Context.Default.Releases_GetReleaseSlim(
            Application_Id,
            Release_Number
        );
    }
    /// <summary>
    /// Gets the a release slim.
    /// </summary>
    public static Task<Tables.Releases_Slim?> Releases_GetReleaseSlimAsync(
        int? Application_Id,
        string? Release_Number
    )
    {
        return Context.Default.Releases_GetReleaseSlimAsync(
            Application_Id,
            Release_Number
        );
    }

    /// <summary>
    /// Gets the a release slim.
    /// </summary>
    public static Tables.Releases_Slim? Releases_GetReleaseSlimById(
        int? Release_Id
    )
    {
        // The same slim row as above, looked up by Release_Id instead of application and number.
        return Context.Default.Releases_GetReleaseSlimById(
            Release_Id
        );
    }
    /// <summary>
    /// Gets the a release slim.
    /// </summary>
    public static Task<Tables.Releases_Slim?> Releases_GetReleaseSlimByIdAsync(
        int? Release_Id
    )
    {
        return Context.Default.Releases_GetReleaseSlimByIdAsync(
            Release_Id
        );
    }

    /// <summary>
    /// Gets the most recent releases for a particular application.
    /// </summary>
    /// <returns>Return value is a collection of Releases_Slim records.</returns>
    public static IList<Tables.Releases_Slim> Releases_GetReleasesSlim(
        int? Application_Id,
        string? ReleaseStatus_Name = null,
        int? Release_Count = null
    )
    {
        // This list overload has no Pipeline_Name filter, unlike Releases_GetReleases.
        return Context.Default.Releases_GetReleasesSlim(
            Application_Id,
            ReleaseStatus_Name,
            Release_Count
        )
        .ToList();
    }
    /// <summary>
    /// Gets the most recent releases for a particular application.
    /// </summary>
    /// <returns>Return value is a collection of Releases_Slim records.</returns>
    public static Task<IList<Tables.Releases_Slim>> Releases_GetReleasesSlimAsync(
        int? Application_Id,
        string? ReleaseStatus_Name = null,
        int? Release_Count = null
    )
    {
        return Context.Default.Releases_GetReleasesSlimAsync(
            Application_Id,
            ReleaseStatus_Name,
            Release_Count
        );
    }

    /// <summary>
    /// Gets release target dates.
    /// </summary>
    /// <returns>Return value is a collection of ReleaseTargetDates records.</returns>
    public static IList<Tables.ReleaseTargetDates> Releases_GetReleaseTargetDates(
        int? Release_Id = null
    )
    {
        // Release_Id is optional; with null the procedure gets no release filter.
        return Context.Default.Releases_GetReleaseTargetDates(
            Release_Id
        )
        .ToList();
    }
    /// <summary>
    /// Gets release target dates.
    /// </summary>
    /// <returns>Return value is a collection of ReleaseTargetDates records.</returns>
    public static Task<IList<Tables.ReleaseTargetDates>> Releases_GetReleaseTargetDatesAsync(
        int? Release_Id = null
    )
    {
        return Context.Default.Releases_GetReleaseTargetDatesAsync(
            Release_Id
        );
    }

    /// <summary>
    /// Imports a release from ReleaseExport.
    /// </summary>
    /// <returns>Scalar value.</returns>
    public static int? Releases_ImportRelease(
        int? Application_Id,
        string? Release_Number,
        string? ReleaseStatus_Name,
        string? Release_Name,
        string? CreatedBy_User_Name,
        DateTime? CreatedOn_Date,
        string? ModifiedBy_User_Name,
        DateTime? ModifiedOn_Date,
        string? CancelledBy_User_Name,
        DateTime? CancelledOn_Date,
        string? CancelledReason_Text,
        long? Release_Sequence,
        string? Pipeline_Name,
        string? Furthest_Build_Number,
        int? Release_Id = null
    )
    {
        // All fifteen values are positional, and several neighbours share a type, such as the
        // user-name strings and the dates; a reordering slip still compiles, so name the arguments
        // at call sites.
        return Context.Default.Releases_ImportRelease(
            Application_Id,
            Release_Number,
            ReleaseStatus_Name,
            Release_Name,
            CreatedBy_User_Name,
            CreatedOn_Date,
            ModifiedBy_User_Name,
            ModifiedOn_Date,
            CancelledBy_User_Name,
            CancelledOn_Date,
            CancelledReason_Text,
            Release_Sequence,
            Pipeline_Name,
            Furthest_Build_Number,
            Release_Id
        );
    }
    /// <summary>
    /// Imports a release from ReleaseExport.
    /// </summary>
    /// <returns>Scalar value.</returns>
    public static Task<int?> Releases_ImportReleaseAsync(
        int? Application_Id,
        string? Release_Number,
        string? ReleaseStatus_Name,
        string? Release_Name,
        string? CreatedBy_User_Name,
        DateTime? CreatedOn_Date,
        string? ModifiedBy_User_Name,
        DateTime? ModifiedOn_Date,
        string? CancelledBy_User_Name,
        DateTime? CancelledOn_Date,
        string? CancelledReason_Text,
        long? Release_Sequence,
        string? Pipeline_Name,
        string? Furthest_Build_Number,
        int? Release_Id = null
    )
    {
        // Argument order must stay the same as in the synchronous import, because the context
        // method takes them by position.
        return Context.Default.Releases_ImportReleaseAsync(
            Application_Id,
            Release_Number,
            ReleaseStatus_Name,
            Release_Name,
            CreatedBy_User_Name,
            CreatedOn_Date,
            ModifiedBy_User_Name,
            ModifiedOn_Date,
            CancelledBy_User_Name,
            CancelledOn_Date,
            CancelledReason_Text,
            Release_Sequence,
            Pipeline_Name,
            Furthest_Build_Number,
            Release_Id
        );
    }

    /// <summary>
    /// Purges release data (typically from the release note table).
    /// </summary>
    public static void Releases_PurgeReleaseData(
        int? Application_Id,
        string? Release_Number
    )
    {
        // This only forwards the purge request; which rows are removed is decided by the stored
        // procedure.
        Context.Default.Releases_PurgeReleaseData(
            Application_Id,
            Release_Number
        );
    }
    /// <summary>
    /// Purges release data (typically from the release note table).
    /// </summary>
    public static Task Releases_PurgeReleaseDataAsync(
        int? Application_Id,
        string? Release_Number
    )
    {
        return Context.Default.Releases_PurgeReleaseDataAsync(
            Application_Id,
            Release_Number
        );
    }

    /// <summary>
    /// Resequences a release.
    /// </summary>
    public static void Releases_ResequenceRelease(
        int? Application_Id,
        string? Release_Number,
        long? Release_Sequence
    )
    {
        // Release_Sequence is a long, matching the type used when importing a release.
        Context.Default.Releases_ResequenceRelease(
            Application_Id,
            Release_Number,
            Release_Sequence
        );
    }
    /// <summary>
    /// Resequences a release.
    /// </summary>
    public static Task Releases_ResequenceReleaseAsync(
        int? Application_Id,
        string? Release_Number,
        long? Release_Sequence
    )
    {
        return Context.Default.Releases_ResequenceReleaseAsync(
            Application_Id,
            Release_Number,
            Release_Sequence
        );
    }

    /// <summary>
    /// Updates a release's CI metadata.
    /// </summary>
    public static void Releases_SetCIInfo(
        int? Release_Id,
        string? CIProject_Name,
        string? CIScope_Name
    )
    {
        // Takes Release_Id, unlike the cancel and set-furthest calls, which are keyed by
        // application and release number.
        Context.Default.Releases_SetCIInfo(
            Release_Id,
            CIProject_Name,
            CIScope_Name
        );
    }
    /// <summary>
    /// Updates a release's CI metadata.
    /// </summary>
    public static Task Releases_SetCIInfoAsync(
        int? Release_Id,
        string? CIProject_Name,
        string? CIScope_Name
    )
    {
        return Context.Default.Releases_SetCIInfoAsync(
            Release_Id,
            CIProject_Name,
            CIScope_Name
        );
    }

    /// <summary>
    /// Sets the configuration file version for a release.
    /// </summary>
    public static void Releases_SetConfigurationFileVersion(
        int? Application_Id,
        string? Release_Number,
        int? ConfigurationFile_Id,
        int? Version_Number
    )
    {
        // Ties a configuration file version to a release chosen by application and number.
        Context.Default.Releases_SetConfigurationFileVersion(
            Application_Id,
            Release_Number,
            ConfigurationFile_Id,
            Version_Number
        );
    }
    /// <summary>
    /// Sets the configuration file version for a release.
    /// </summary>
    public static Task Releases_SetConfigurationFileVersionAsync(
        int? Application_Id,
        string? Release_Number,
        int? ConfigurationFile_Id,
        int? Version_Number
    )
    {
        return Context.Default.Releases_SetConfigurationFileVersionAsync(
            Application_Id,
            Release_Number,
            ConfigurationFile_Id,
            Version_Number
        );
    }

    /// <summary>
    /// Sets the furthest successfully-deployed build for this release.
    /// </summary>
    public static void Releases_SetFurthestBuild(
        int? Application_Id,
        string? Release_Number,
        string? Build_Number
    )
    {
        // The build is given by its number, so Build_Number is interpreted within the release
        // chosen by application and release number.
        Context.Default.Releases_SetFurthestBuild(
            Application_Id,
            Release_Number,
            Build_Number
        );
    }
    /// <summary>
    /// Sets the furthest successfully-deployed build for this release.
    /// </summary>
    public static Task Releases_SetFurthestBuildAsync(
        int? Application_Id,
        string? Release_Number,
        string? Build_Number
    )
    {
        return Context.Default.Releases_SetFurthestBuildAsync(
            Application_Id,
            Release_Number,
            Build_Number
        );
    }

    /// <summary>
    /// Updates a release's Git metadata.
    /// </summary>
    public static void Releases_SetGitInfo(
        int? Release_Id,
        string? GitRepository_Name,
        string? GitBranch_Name
    )
    {
        // Both Git names are passed through as given; null values reach the procedure as database
        // nulls.
        Context.Default.Releases_SetGitInfo(
            Release_Id,
            GitRepository_Name,
            GitBranch_Name
        );
    }
    /// <summary>
    /// Updates a release's Git metadata.
    /// </summary>
    public static Task Releases_SetGitInfoAsync(
        int? Release_Id,
        string? GitRepository_Name,
        string? GitBranch_Name
    )
    {
        return Context.Default.Releases_SetGitInfoAsync(
            Release_Id,
            GitRepository_Name,
            GitBranch_Name
        );
    }

    /// <summary>
    /// Uncancels a release.
    /// </summary>
    public static void Releases_UnCancelRelease(
        int? Application_Id,
        string? Release_Number
    )
    {
        // Takes the same key as Releases_CancelRelease, but no reason text.
        Context.Default.Releases_UnCancelRelease(
            Application_Id,
            Release_Number
        );
    }
    /// <summary>
    /// Uncancels a release.
    /// </summary>
    public static Task Releases_UnCancelReleaseAsync(
        int? Application_Id,
        string? Release_Number
    )
    {
        return Context.Default.Releases_UnCancelReleaseAsync(
            Application_Id,
            Release_Number
        );
    }
}
