/*
 * Exposes database procedures for releases, release notes, target dates, remote repositories, raft
 * items and resource monitors as methods on the data context, mostly in synchronous and
 * asynchronous pairs that differ only in how they wait. Each method asks Context.ArgFactory for
 * the parameter array of one procedure. It passes that array, with the procedure name taken from
 * nameof of the synchronous method, to a base-class executor chosen by the shape of the result:
 * non-query, scalar, single row, table, or several tables plus output values. Methods that read
 * several result sets consume them in a fixed order from one IDbDataResult. They then copy output
 * values back into the same parameter array before wrapping the lists in a DB.Outputs object. No
 * fields are declared here, so any state between calls lives in the inherited context.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Data;

#nullable enable
#nullable disable

namespace Privobex.BuildMaster.Data
{
  public static partial class DB
  {
    public sealed partial class Context : BuildMasterDatabaseContext
    {
      /// <summary>
      /// Runs the cancel procedure without reading a result. The name passed is the synchronous
      /// method's name, so both overloads reach the same procedure.
      /// </summary>
      public Task Releases_CancelReleaseAsync(int? Application_Id, string Release_Number, string CancelledReason_Text)
      {
        return this.ExecuteNonQueryAsync(nameof (Releases_CancelRelease), Context.ArgFactory.Releases_CancelRelease(Application_Id, Release_Number, CancelledReason_Text));
      }

      /// <summary>
      /// Synchronous twin of Releases_CancelReleaseAsync. Both go through the same factory method,
      /// so a change to the procedure's parameters is made in one place.
      /// </summary>
      public void Releases_CancelRelease(int? Application_Id, string Release_Number, string CancelledReason_Text)
      {
        this.ExecuteNonQuery(nameof (Releases_CancelRelease), Context.ArgFactory.Releases_CancelRelease(Application_Id, Release_Number, CancelledReason_Text));
      }

      /// <summary>
      /// Returns a plain Task, so unlike the note and target-date methods no value comes back from
      /// this create-or-update call.
      /// </summary>
      public Task Releases_CreateOrUpdateReleaseAsync(int? Application_Id, string Release_Number, string Pipeline_Name, string Release_Name)
      {
        return this.ExecuteNonQueryAsync(nameof (Releases_CreateOrUpdateRelease), Context.ArgFactory.Releases_CreateOrUpdateRelease(Application_Id, Release_Number, Pipeline_Name, Release_Name));
      }

      /// <summary>
      /// Same procedure and arguments as the async form, run on the calling thread.
      /// </summary>
      public void Releases_CreateOrUpdateRelease(int? Application_Id, string Release_Number, string Pipeline_Name, string Release_Name)
      {
        this.ExecuteNonQuery(nameof (Releases_CreateOrUpdateRelease), Context.ArgFactory.Releases_CreateOrUpdateRelease(Application_Id, Release_Number, Pipeline_Name, Release_Name));
      }

      /// <summary>
      /// Build_Id and ReleaseNote_Sequence default to null when omitted, and the result is typed
      /// int?, so callers must handle a missing value. The trailing 3 equals the zero-based
      /// position of ReleaseNote_Sequence among the four arguments given to the factory. The
      /// synchronous overload passes the same 3, so the two must change together.
      /// </summary>
      public Task<int?> Releases_CreateOrUpdateReleaseNoteAsync(
        int? Release_Id,
        string Notes_Text,
        int? Build_Id = null,
        int? ReleaseNote_Sequence = null)
      {
        return this.ExecuteScalarAsync<int?>(nameof (Releases_CreateOrUpdateReleaseNote), Context.ArgFactory.Releases_CreateOrUpdateReleaseNote(Release_Id, Notes_Text, Build_Id, ReleaseNote_Sequence), 3);
      }

      /// <summary>
      /// Blocking form of Releases_CreateOrUpdateReleaseNoteAsync with identical arguments and the
      /// same trailing constant.
      /// </summary>
      public int? Releases_CreateOrUpdateReleaseNote(
        int? Release_Id,
        string Notes_Text,
        int? Build_Id = null,
        int? ReleaseNote_Sequence = null)
      {
        return this.ExecuteScalar<int?>(nameof (Releases_CreateOrUpdateReleaseNote), Context.ArgFactory.Releases_CreateOrUpdateReleaseNote(Release_Id, Notes_Text, Build_Id, ReleaseNote_Sequence), 3);
      }

      /// <summary>
      /// Start_Date and End_Date are nullable and passed as given, with no ordering check here, so
      /// a start after the end reaches the procedure unchanged. The trailing 4 equals the
      /// zero-based position of ReleaseTargetDate_Id among the five arguments, matching the
      /// synchronous overload.
      /// </summary>
      public Task<int?> Releases_CreateOrUpdateReleaseTargetDateAsync(
        int? Release_Id,
        string Target_Name,
        DateTime? Start_Date,
        DateTime? End_Date,
        int? ReleaseTargetDate_Id = null)
      {
        return this.ExecuteScalarAsync<int?>(nameof (Releases_CreateOrUpdateReleaseTargetDate), Context.ArgFactory.Releases_CreateOrUpdateReleaseTargetDate(Release_Id, Target_Name, Start_Date, End_Date, ReleaseTargetDate_Id), 4);
      }

      /// <summary>
      /// Synchronous form. Keep its trailing 4 and argument order identical to the async version.
      /// </summary>
      public int? Releases_CreateOrUpdateReleaseTargetDate(
        int? Release_Id,
        string Target_Name,
        DateTime? Start_Date,
        DateTime? End_Date,
        int? ReleaseTargetDate_Id = null)
      {
        return this.ExecuteScalar<int?>(nameof (Releases_CreateOrUpdateReleaseTargetDate), Context.ArgFactory.Releases_CreateOrUpdateReleaseTargetDate(Release_Id, Target_Name, Start_Date, End_Date, ReleaseTargetDate_Id), 4);
      }

      /// <summary>
      /// Deletes one note, identified by the pair of release id and sequence rather than by a
      /// single key.
      /// </summary>
      public Task Releases_DeleteReleaseNoteAsync(int? Release_Id, int? ReleaseNote_Sequence)
      {
        return this.ExecuteNonQueryAsync(nameof (Releases_DeleteReleaseNote), Context.ArgFactory.Releases_DeleteReleaseNote(Release_Id, ReleaseNote_Sequence));
      }

      /// <summary>
      /// Blocking counterpart. It returns nothing, so the caller cannot see whether a matching note
      /// existed.
      /// </summary>
      public void Releases_DeleteReleaseNote(int? Release_Id, int? ReleaseNote_Sequence)
      {
        this.ExecuteNonQuery(nameof (Releases_DeleteReleaseNote), Context.ArgFactory.Releases_DeleteReleaseNote(Release_Id, ReleaseNote_Sequence));
      }

      /// <summary>
      /// Deletes a target date by its own id alone, unlike notes, which are addressed through the
      /// release.
      /// </summary>
      public Task Releases_DeleteReleaseTargetDateAsync(int? ReleaseTargetDate_Id)
      {
        return this.ExecuteNonQueryAsync(nameof (Releases_DeleteReleaseTargetDate), Context.ArgFactory.Releases_DeleteReleaseTargetDate(ReleaseTargetDate_Id));
      }

      /// <summary>
      /// Synchronous form of the target-date delete.
      /// </summary>
      public void Releases_DeleteReleaseTargetDate(int? ReleaseTargetDate_Id)
      {
        this.ExecuteNonQuery(nameof (Releases_DeleteReleaseTargetDate), Context.ArgFactory.Releases_DeleteReleaseTargetDate(ReleaseTargetDate_Id));
      }

      /// <summary>
      /// Reads a release as two result sets from one command: the extended release rows first, then
      /// its configuration-file rows. The whole first list is returned, not just its first row, so
      /// callers decide how to treat zero or several matches.
      /// </summary>
      public async Task<DB.Outputs.Releases_GetRelease> Releases_GetReleaseAsync(
        int? Application_Id,
        string Release_Number)
      {
        // The array is kept in p because the same instances receive output values after the reads.
        GenericDbParameter[] p = Context.ArgFactory.Releases_GetRelease(Application_Id, Release_Number);
        // The using block disposes the result even if a read throws. ConfigureAwait(false) lets
        // the continuation run without returning to the caller's synchronization context.
        using (IDbDataResult mResult = await this.ExecuteAsync(nameof (Releases_GetRelease), p, DatabaseCommandReturnType.OutputParametersAndMultipleTables).ConfigureAwait(false))
        {
          // ReadAndAdvanceAsync reads the current result set and moves to the next. These two
          // reads must therefore stay in the order the procedure emits its sets; swapping them
          // would map rows to the wrong type.
          IList<Privobex.BuildMaster.Data.Tables.Releases_Extended> tableReleases_Extended = await DatabaseContext.ReadAndAdvanceAsync<Privobex.BuildMaster.Data.Tables.Releases_Extended>(mResult).ConfigureAwait(false);
          IList<Privobex.BuildMaster.Data.Tables.ReleaseConfigurationFiles> releaseConfigurationFiles = await DatabaseContext.ReadAndAdvanceAsync<Privobex.BuildMaster.Data.Tables.ReleaseConfigurationFiles>(mResult).ConfigureAwait(false);
          // Output values are copied only after both sets are read, since with ADO.NET providers
          // output parameters are generally filled once the result sets have been consumed.
          mResult.CopyOutputValues((ReadOnlySpan<GenericDbParameter>) p);
          DB.Outputs.Releases_GetRelease releaseGetRelease = new DB.Outputs.Releases_GetRelease {
          Releases_Extended = (IList<Privobex.BuildMaster.Data.Tables.Releases_Extended>) tableReleases_Extended,
          ReleaseConfigurationFiles = (IList<Privobex.BuildMaster.Data.Tables.ReleaseConfigurationFiles>) releaseConfigurationFiles };
          return releaseGetRelease;
        }
      }

      /// <summary>
      /// Blocking twin of Releases_GetReleaseAsync with the same two-set order and output copy.
      /// </summary>
      public DB.Outputs.Releases_GetRelease Releases_GetRelease(
        int? Application_Id,
        string Release_Number)
      {
        GenericDbParameter[] p = Context.ArgFactory.Releases_GetRelease(Application_Id, Release_Number);
        using (IDbDataResult mResult = this.Execute(nameof (Releases_GetRelease), p, DatabaseCommandReturnType.OutputParametersAndMultipleTables))
        {
          // The first set is the extended release rows; the read below depends on this one having
          // advanced the result.
          IList<Privobex.BuildMaster.Data.Tables.Releases_Extended> tableReleasesExtended = DatabaseContext.ReadAndAdvance<Privobex.BuildMaster.Data.Tables.Releases_Extended>(mResult);
          IList<Privobex.BuildMaster.Data.Tables.ReleaseConfigurationFiles> releaseConfigurationFiles = DatabaseContext.ReadAndAdvance<Privobex.BuildMaster.Data.Tables.ReleaseConfigurationFiles>(mResult);
          // Copied after both reads, as in the async version.
          mResult.CopyOutputValues((ReadOnlySpan<GenericDbParameter>) p);
          DB.Outputs.Releases_GetRelease releaseGetRelease = new DB.Outputs.Releases_GetRelease {
          Releases_Extended = (IList<Privobex.BuildMaster.Data.Tables.Releases_Extended>) tableReleasesExtended,
          ReleaseConfigurationFiles = (IList<Privobex.BuildMaster.Data.Tables.ReleaseConfigurationFiles>) releaseConfigurationFiles };
          return releaseGetRelease;
        }
      }

      /// <summary>
      /// Fetches one extended release row by id through ExecuteRowAsync, without the configuration
      /// files that Releases_GetRelease also returns.
      /// </summary>
      public Task<Privobex.BuildMaster.Data.Tables.Releases_Extended> Releases_GetReleaseByIdAsync(
        int? Release_Id)
      {
        return this.ExecuteRowAsync<Privobex.BuildMaster.Data.Tables.Releases_Extended>(nameof (Releases_GetReleaseById), Context.ArgFactory.Releases_GetReleaseById(Release_Id));
      }

      /// <summary>
      /// Synchronous form of the by-id lookup.
      /// </summary>
      public Privobex.BuildMaster.Data.Tables.Releases_Extended Releases_GetReleaseById(
        int? Release_Id)
      {
        return this.ExecuteRow<Privobex.BuildMaster.Data.Tables.Releases_Extended>(nameof (Releases_GetReleaseById), Context.ArgFactory.Releases_GetReleaseById(Release_Id));
      }

      /// <summary>
      /// Looks up a single note by release id plus sequence, the same key pair used by
      /// Releases_DeleteReleaseNote.
      /// </summary>
      public Task<Privobex.BuildMaster.Data.Tables.ReleaseNotes_Extended> Releases_GetReleaseNoteAsync(
        int? Release_Id,
        int? ReleaseNote_Sequence)
      {
        return this.ExecuteRowAsync<Privobex.BuildMaster.Data.Tables.ReleaseNotes_Extended>(nameof (Releases_GetReleaseNote), Context.ArgFactory.Releases_GetReleaseNote(Release_Id, ReleaseNote_Sequence));
      }

      /// <summary>
      /// Blocking form of the single-note lookup.
      /// </summary>
      public Privobex.BuildMaster.Data.Tables.ReleaseNotes_Extended Releases_GetReleaseNote(
        int? Release_Id,
        int? ReleaseNote_Sequence)
      {
        return this.ExecuteRow<Privobex.BuildMaster.Data.Tables.ReleaseNotes_Extended>(nameof (Releases_GetReleaseNote), Context.ArgFactory.Releases_GetReleaseNote(Release_Id, ReleaseNote_Sequence));
      }

      /// <summary>
      /// Build_Id is optional and defaults to null. The async form yields the whole table as an
      /// IList.
      /// </summary>
      public Task<IList<Privobex.BuildMaster.Data.Tables.ReleaseNotes_Extended>> Releases_GetReleaseNotesAsync(
        int? Release_Id,
        int? Build_Id = null)
      {
        return this.ExecuteTableAsync<Privobex.BuildMaster.Data.Tables.ReleaseNotes_Extended>(nameof (Releases_GetReleaseNotes), Context.ArgFactory.Releases_GetReleaseNotes(Release_Id, Build_Id));
      }

      /// <summary>
      /// Returns IEnumerable from EnumerateTable rather than IList, so callers of the synchronous
      /// form should not rely on list members such as Count or indexing.
      /// </summary>
      public IEnumerable<Privobex.BuildMaster.Data.Tables.ReleaseNotes_Extended> Releases_GetReleaseNotes(
        int? Release_Id,
        int? Build_Id = null)
      {
        return (IEnumerable<Privobex.BuildMaster.Data.Tables.ReleaseNotes_Extended>) this.EnumerateTable<Privobex.BuildMaster.Data.Tables.ReleaseNotes_Extended>(nameof (Releases_GetReleaseNotes), Context.ArgFactory.Releases_GetReleaseNotes(Release_Id, Build_Id));
      }

      /// <summary>
      /// All three filters default to null when omitted. For example,
      /// Releases_GetReleasesAsync(appId) passes only the application id, with null
      /// ReleaseStatus_Name, Pipeline_Name and Release_Count.
      /// </summary>
      public Task<IList<Privobex.BuildMaster.Data.Tables.Releases_Extended>> Releases_GetReleasesAsync(
        int? Application_Id,
        string ReleaseStatus_Name = null,
        string Pipeline_Name = null,
        int? Release_Count = null)
      {
        return this.ExecuteTableAsync<Privobex.BuildMaster.Data.Tables.Releases_Extended>(nameof (Releases_GetReleases), Context.ArgFactory.Releases_GetReleases(Application_Id, ReleaseStatus_Name, Pipeline_Name, Release_Count));
      }

      /// <summary>
      /// Synchronous form of the release list, returning IEnumerable like the other EnumerateTable
      /// calls here.
      /// </summary>
      public IEnumerable<Privobex.BuildMaster.Data.Tables.Releases_Extended> Releases_GetReleases(
        int? Application_Id,
        string ReleaseStatus_Name = null,
        string Pipeline_Name = null,
        int? Release_Count = null)
      {
        return (IEnumerable<Privobex.BuildMaster.Data.Tables.Releases_Extended>) this.EnumerateTable<Privobex.BuildMaster.Data.Tables.Releases_Extended>(nameof (Releases_GetReleases), Context.ArgFactory.Releases_GetReleases(Application_Id, ReleaseStatus_Name, Pipeline_Name, Release_Count));
      }

      /// <summary>
      /// Slim variant keyed by application id and release number, reading Releases_Slim rows
      /// instead of Releases_Extended.
      /// </summary>
      public Task<Privobex.BuildMaster.Data.Tables.Releases_Slim> Releases_GetReleaseSlimAsync(
        int? Application_Id,
        string Release_Number)
      {
        return this.ExecuteRowAsync<Privobex.BuildMaster.Data.Tables.Releases_Slim>(nameof (Releases_GetReleaseSlim), Context.ArgFactory.Releases_GetReleaseSlim(Application_Id, Release_Number));
      }

      /// <summary>
      /// Blocking form of the slim lookup by number.
      /// </summary>
      public Privobex.BuildMaster.Data.Tables.Releases_Slim Releases_GetReleaseSlim(
        int? Application_Id,
        string Release_Number)
      {
        return this.ExecuteRow<Privobex.BuildMaster.Data.Tables.Releases_Slim>(nameof (Releases_GetReleaseSlim), Context.ArgFactory.Releases_GetReleaseSlim(Application_Id, Release_Number));
      }

      /// <summary>
      /// Slim lookup by release id.
      /// </summary>
      public Task<Privobex.BuildMaster.Data.Tables.Releases_Slim> Releases_GetReleaseSlimByIdAsync(
        int? Release_Id)
      {
        return this.ExecuteRowAsync<Privobex.BuildMaster.Data.Tables.Releases_Slim>(nameof (Releases_GetReleaseSlimById), Context.ArgFactory.Releases_GetReleaseSlimById(Release_Id));
      }

      /// <summary>
      /// Blocking slim lookup by id.
      /// </summary>
      public Privobex.BuildMaster.Data.Tables.Releases_Slim Releases_GetReleaseSlimById(
        int? Release_Id)
      {
        return this.ExecuteRow<Privobex.BuildMaster.Data.Tables.Releases_Slim>(nameof (Releases_GetReleaseSlimById), Context.ArgFactory.Releases_GetReleaseSlimById(Release_Id));
      }

      /// <summary>
      /// Slim list with the status and count filters of Releases_GetReleasesAsync but no pipeline
      /// filter.
      /// </summary>
      public Task<IList<Privobex.BuildMaster.Data.Tables.Releases_Slim>> Releases_GetReleasesSlimAsync(
        int? Application_Id,
        string ReleaseStatus_Name = null,
        int? Release_Count = null)
      {
        return this.ExecuteTableAsync<Privobex.BuildMaster.Data.Tables.Releases_Slim>(nameof (Releases_GetReleasesSlim), Context.ArgFactory.Releases_GetReleasesSlim(Application_Id, ReleaseStatus_Name, Release_Count));
      }

      /// <summary>
      /// Synchronous slim list, returned as IEnumerable.
      /// </summary>
      public IEnumerable<Privobex.BuildMaster.Data.Tables.Releases_Slim> Releases_GetReleasesSlim(
        int? Application_Id,
        string ReleaseStatus_Name = null,
        int? Release_Count = null)
      {
        return (IEnumerable<Privobex.BuildMaster.Data.Tables.Releases_Slim>) this.EnumerateTable<Privobex.BuildMaster.Data.Tables.Releases_Slim>(nameof (Releases_GetReleasesSlim), Context.ArgFactory.Releases_GetReleasesSlim(Application_Id, ReleaseStatus_Name, Release_Count));
      }

      /// <summary>
      /// Release_Id is optional here, unlike the other release lookups, so the call can be made
      /// with no argument at all, passing null to the procedure.
      /// </summary>
      public Task<IList<Privobex.BuildMaster.Data.Tables.ReleaseTargetDates>> Releases_GetReleaseTargetDatesAsync(
        int? Release_Id = null)
      {
        return this.ExecuteTableAsync<Privobex.BuildMaster.Data.Tables.ReleaseTargetDates>(nameof (Releases_GetReleaseTargetDates), Context.ArgFactory.Releases_GetReleaseTargetDates(Release_Id));
      }

      /// <summary>
      /// Synchronous form of the target-date list.
      /// </summary>
      public IEnumerable<Privobex.BuildMaster.Data.Tables.ReleaseTargetDates> Releases_GetReleaseTargetDates(
        int? Release_Id = null)
      {
        return (IEnumerable<Privobex.BuildMaster.Data.Tables.ReleaseTargetDates>) this.EnumerateTable<Privobex.BuildMaster.Data.Tables.ReleaseTargetDates>(nameof (Releases_GetReleaseTargetDates), Context.ArgFactory.Releases_GetReleaseTargetDates(Release_Id));
      }

      /// <summary>
      /// Writes a release with every audit field supplied by the caller: creator, modifier,
      /// canceller, their dates, sequence, pipeline and furthest build. Release_Id is last and
      /// optional. The trailing 14 equals its zero-based position among the fifteen arguments, and
      /// the synchronous overload passes the same value.
      /// </summary>
      public Task<int?> Releases_ImportReleaseAsync(
        int? Application_Id,
        string Release_Number,
        string ReleaseStatus_Name,
        string Release_Name,
        string CreatedBy_User_Name,
        DateTime? CreatedOn_Date,
        string ModifiedBy_User_Name,
        DateTime? ModifiedOn_Date,
        string CancelledBy_User_Name,
        DateTime? CancelledOn_Date,
        string CancelledReason_Text,
        long? Release_Sequence,
        string Pipeline_Name,
        string Furthest_Build_Number,
        int? Release_Id = null)
      {
        // The factory receives the arguments in the declared order. Adding a parameter means
        // updating this call, the synchronous one and the factory method together.
        return this.ExecuteScalarAsync<int?>(nameof (Releases_ImportRelease), Context.ArgFactory.Releases_ImportRelease(Application_Id, Release_Number, ReleaseStatus_Name, Release_Name, CreatedBy_User_Name, CreatedOn_Date, ModifiedBy_User_Name, ModifiedOn_Date, CancelledBy_User_Name, CancelledOn_Date, CancelledReason_Text, Release_Sequence, Pipeline_Name, Furthest_Build_Number, Release_Id), 14);
      }

      /// <summary>
      /// Blocking import with the same arguments and the same trailing 14.
      /// </summary>
      public int? Releases_ImportRelease(
        int? Application_Id,
        string Release_Number,
        string ReleaseStatus_Name,
        string Release_Name,
        string CreatedBy_User_Name,
        DateTime? CreatedOn_Date,
        string ModifiedBy_User_Name,
        DateTime? ModifiedOn_Date,
        string CancelledBy_User_Name,
        DateTime? CancelledOn_Date,
        string CancelledReason_Text,
        long? Release_Sequence,
        string Pipeline_Name,
        string Furthest_Build_Number,
        int? Release_Id = null)
      {
        return this.ExecuteScalar<int?>(nameof (Releases_ImportRelease), Context.ArgFactory.Releases_ImportRelease(Application_Id, Release_Number, ReleaseStatus_Name, Release_Name, CreatedBy_User_Name, CreatedOn_Date, ModifiedBy_User_Name, ModifiedOn_Date, CancelledBy_User_Name, CancelledOn_Date, CancelledReason_Text, Release_Sequence, Pipeline_Name, Furthest_Build_Number, Release_Id), 14);
      }

      /// <summary>
      /// Purges by application id and release number. Like the other non-query calls, it reports
      /// nothing back.
      /// </summary>
      public Task Releases_PurgeReleaseDataAsync(int? Application_Id, string Release_Number)
      {
        return this.ExecuteNonQueryAsync(nameof (Releases_PurgeReleaseData), Context.ArgFactory.Releases_PurgeReleaseData(Application_Id, Release_Number));
      }

      /// <summary>
      /// Synchronous purge.
      /// </summary>
      public void Releases_PurgeReleaseData(int? Application_Id, string Release_Number)
      {
        this.ExecuteNonQuery(nameof (Releases_PurgeReleaseData), Context.ArgFactory.Releases_PurgeReleaseData(Application_Id, Release_Number));
      }

      /// <summary>
      /// Release_Sequence is a long?, matching the long? sequence taken by the import methods.
      /// </summary>
      public Task Releases_ResequenceReleaseAsync(
        int? Application_Id,
        string Release_Number,
        long? Release_Sequence)
      {
        return this.ExecuteNonQueryAsync(nameof (Releases_ResequenceRelease), Context.ArgFactory.Releases_ResequenceRelease(Application_Id, Release_Number, Release_Sequence));
      }

      /// <summary>
      /// Blocking resequence.
      /// </summary>
      public void Releases_ResequenceRelease(
        int? Application_Id,
        string Release_Number,
        long? Release_Sequence)
      {
        this.ExecuteNonQuery(nameof (Releases_ResequenceRelease), Context.ArgFactory.Releases_ResequenceRelease(Application_Id, Release_Number, Release_Sequence));
      }

      /// <summary>
      /// Sets the CI project and scope names on a release addressed by id, not by application and
      /// number.
      /// </summary>
      public Task Releases_SetCIInfoAsync(
        int? Release_Id,
        string CIProject_Name,
        string CIScope_Name)
      {
        return this.ExecuteNonQueryAsync(nameof (Releases_SetCIInfo), Context.ArgFactory.Releases_SetCIInfo(Release_Id, CIProject_Name, CIScope_Name));
      }

      /// <summary>
      /// Synchronous form of Releases_SetCIInfoAsync.
      /// </summary>
      public void Releases_SetCIInfo(int? Release_Id, string CIProject_Name, string CIScope_Name)
      {
        this.ExecuteNonQuery(nameof (Releases_SetCIInfo), Context.ArgFactory.Releases_SetCIInfo(Release_Id, CIProject_Name, CIScope_Name));
      }

      /// <summary>
      /// Sets the version of one configuration file for a release addressed by application id and
      /// number.
      /// </summary>
      public Task Releases_SetConfigurationFileVersionAsync(
        int? Application_Id,
        string Release_Number,
        int? ConfigurationFile_Id,
        int? Version_Number)
      {
        return this.ExecuteNonQueryAsync(nameof (Releases_SetConfigurationFileVersion), Context.ArgFactory.Releases_SetConfigurationFileVersion(Application_Id, Release_Number, ConfigurationFile_Id, Version_Number));
      }

      /// <summary>
      /// Blocking form of the configuration-file version update.
      /// </summary>
      public void Releases_SetConfigurationFileVersion(
        int? Application_Id,
        string Release_Number,
        int? ConfigurationFile_Id,
        int? Version_Number)
      {
        this.ExecuteNonQuery(nameof (Releases_SetConfigurationFileVersion), Context.ArgFactory.Releases_SetConfigurationFileVersion(Application_Id, Release_Number, ConfigurationFile_Id, Version_Number));
      }

      /// <summary>
      /// Build_Number is a string, as is Furthest_Build_Number in the import methods.
      /// </summary>
      public Task Releases_SetFurthestBuildAsync(
        int? Application_Id,
        string Release_Number,
        string Build_Number)
      {
        return this.ExecuteNonQueryAsync(nameof (Releases_SetFurthestBuild), Context.ArgFactory.Releases_SetFurthestBuild(Application_Id, Release_Number, Build_Number));
      }

      /// <summary>
      /// Synchronous form of the furthest-build update.
      /// </summary>
      public void Releases_SetFurthestBuild(int? Application_Id, string Release_Number, string Build_Number)
      {
        this.ExecuteNonQuery(nameof (Releases_SetFurthestBuild), Context.ArgFactory.Releases_SetFurthestBuild(Application_Id, Release_Number, Build_Number));
      }

      /// <summary>
      /// Stores repository and branch names against a release id, paralleling Releases_SetCIInfo.
      /// </summary>
      public Task Releases_SetGitInfoAsync(
        int? Release_Id,
        string GitRepository_Name,
        string GitBranch_Name)
      {
        return this.ExecuteNonQueryAsync(nameof (Releases_SetGitInfo), Context.ArgFactory.Releases_SetGitInfo(Release_Id, GitRepository_Name, GitBranch_Name));
      }

      /// <summary>
      /// Blocking form of the Git info update.
      /// </summary>
      public void Releases_SetGitInfo(int? Release_Id, string GitRepository_Name, string GitBranch_Name)
      {
        this.ExecuteNonQuery(nameof (Releases_SetGitInfo), Context.ArgFactory.Releases_SetGitInfo(Release_Id, GitRepository_Name, GitBranch_Name));
      }

      /// <summary>
      /// Reverses a cancellation. It takes no reason text, unlike Releases_CancelReleaseAsync.
      /// </summary>
      public Task Releases_UnCancelReleaseAsync(int? Application_Id, string Release_Number)
      {
        return this.ExecuteNonQueryAsync(nameof (Releases_UnCancelRelease), Context.ArgFactory.Releases_UnCancelRelease(Application_Id, Release_Number));
      }

      /// <summary>
      /// Synchronous un-cancel.
      /// </summary>
      public void Releases_UnCancelRelease(int? Application_Id, string Release_Number)
      {
        this.ExecuteNonQuery(nameof (Releases_UnCancelRelease), Context.ArgFactory.Releases_UnCancelRelease(Application_Id, Release_Number));
      }

      /// <summary>
      /// Generic over the row type, so any type implementing TableTypes.IRemoteRepositoryBranchData
      /// can be passed. The factory turns the secure-resource id and the branch sequence into the
      /// procedure's arguments.
      /// </summary>
      public Task RemoteRepositories_UpdateRemoteRepositoryAsync<TRemoteRepositoryBranchData>(
        int? SecureResource_Id,
        IEnumerable<TRemoteRepositoryBranchData> RemoteRepositoryBranchData_Table)
        where TRemoteRepositoryBranchData : TableTypes.IRemoteRepositoryBranchData
      {
        return this.ExecuteNonQueryAsync(nameof (RemoteRepositories_UpdateRemoteRepository), Context.ArgFactory.RemoteRepositories_UpdateRemoteRepository<TRemoteRepositoryBranchData>(SecureResource_Id, RemoteRepositoryBranchData_Table));
      }

      /// <summary>
      /// Synchronous form with the same constraint on the branch row type.
      /// </summary>
      public void RemoteRepositories_UpdateRemoteRepository<TRemoteRepositoryBranchData>(
        int? SecureResource_Id,
        IEnumerable<TRemoteRepositoryBranchData> RemoteRepositoryBranchData_Table)
        where TRemoteRepositoryBranchData : TableTypes.IRemoteRepositoryBranchData
      {
        this.ExecuteNonQuery(nameof (RemoteRepositories_UpdateRemoteRepository), Context.ArgFactory.RemoteRepositories_UpdateRemoteRepository<TRemoteRepositoryBranchData>(SecureResource_Id, RemoteRepositoryBranchData_Table));
      }

      /// <summary>
      /// Reads the repository as one row plus its branch list from two result sets of one command.
      /// FirstOrDefault makes RemoteRepositories null when the first set is empty, while the
      /// branches stay a list.
      /// </summary>
      public async Task<DB.Outputs.RemoteRepositories_GetRemoteRepository> RemoteRepositories_GetRemoteRepositoryAsync(
        int? SecureResource_Id)
      {
        GenericDbParameter[] p = Context.ArgFactory.RemoteRepositories_GetRemoteRepository(SecureResource_Id);
        // The using block keeps the result alive across both reads and the output copy, then
        // disposes it.
        using (IDbDataResult mResult = await this.ExecuteAsync(nameof (RemoteRepositories_GetRemoteRepository), p, DatabaseCommandReturnType.OutputParametersAndMultipleTables).ConfigureAwait(false))
        {
          // Repository rows are read first, then branches; this order must follow the procedure's
          // sets.
          IList<Privobex.BuildMaster.Data.Tables.RemoteRepositories> tableRemoteRepositories = await DatabaseContext.ReadAndAdvanceAsync<Privobex.BuildMaster.Data.Tables.RemoteRepositories>(mResult).ConfigureAwait(false);
          IList<Privobex.BuildMaster.Data.Tables.RemoteRepositoryBranches> resourceBranches = await DatabaseContext.ReadAndAdvanceAsync<Privobex.BuildMaster.Data.Tables.RemoteRepositoryBranches>(mResult).ConfigureAwait(false);
          // Output values are copied only after both sets are consumed.
          mResult.CopyOutputValues((ReadOnlySpan<GenericDbParameter>) p);
          return new DB.Outputs.RemoteRepositories_GetRemoteRepository()
          {
            RemoteRepositories = tableRemoteRepositories.FirstOrDefault<Privobex.BuildMaster.Data.Tables.RemoteRepositories>(),
            RemoteRepositoryBranches = resourceBranches
          };
        }
      }

      /// <summary>
      /// Blocking form; it applies FirstOrDefault inline on the first set before advancing to the
      /// branches.
      /// </summary>
      public DB.Outputs.RemoteRepositories_GetRemoteRepository RemoteRepositories_GetRemoteRepository(
        int? SecureResource_Id)
      {
        GenericDbParameter[] p = Context.ArgFactory.RemoteRepositories_GetRemoteRepository(SecureResource_Id);
        using (IDbDataResult mResult = this.Execute(nameof (RemoteRepositories_GetRemoteRepository), p, DatabaseCommandReturnType.OutputParametersAndMultipleTables))
        {
          // Any rows after the first in this set are discarded.
          Privobex.BuildMaster.Data.Tables.RemoteRepositories remoteRepositories = DatabaseContext.ReadAndAdvance<Privobex.BuildMaster.Data.Tables.RemoteRepositories>(mResult).FirstOrDefault<Privobex.BuildMaster.Data.Tables.RemoteRepositories>();
          IList<Privobex.BuildMaster.Data.Tables.RemoteRepositoryBranches> resourceBranches = DatabaseContext.ReadAndAdvance<Privobex.BuildMaster.Data.Tables.RemoteRepositoryBranches>(mResult);
          mResult.CopyOutputValues((ReadOnlySpan<GenericDbParameter>) p);
          return new DB.Outputs.RemoteRepositories_GetRemoteRepository()
          {
            RemoteRepositories = remoteRepositories,
            RemoteRepositoryBranches = resourceBranches
          };
        }
      }

      /// <summary>
      /// Renames one raft item by id. The procedure name comes from nameof(Rafts_RenameRaftItem),
      /// so that member must keep its name for this call to reach the same procedure.
      /// </summary>
      public Task Rafts_RenameRaftItemAsync(int? RaftItem_Id, string RaftItem_Name)
      {
        return this.ExecuteNonQueryAsync(nameof (Rafts_RenameRaftItem), Context.ArgFactory.Rafts_RenameRaftItem(RaftItem_Id, RaftItem_Name));
      }

      /// <summary>
      /// Lists monitors filtered by optional application and secure-resource ids, both null by
      /// default. It returns the full monitor list and the full state list from two sets of one
      /// command.
      /// </summary>
      public DB.Outputs.ResourceMonitors_GetResourceMonitors ResourceMonitors_GetResourceMonitors(
        int? Application_Id = null,
        int? SecureResource_Id = null)
      {
        GenericDbParameter[] p = Context.ArgFactory.ResourceMonitors_GetResourceMonitors(Application_Id, SecureResource_Id);
        using (IDbDataResult mResult = this.Execute(nameof (ResourceMonitors_GetResourceMonitors), p, DatabaseCommandReturnType.OutputParametersAndMultipleTables))
        {
          // Monitor rows come first and states second, matching the procedure's set order.
          IList<Privobex.BuildMaster.Data.Tables.ResourceMonitors_Extended> resourceMonitors = DatabaseContext.ReadAndAdvance<Privobex.BuildMaster.Data.Tables.ResourceMonitors_Extended>(mResult);
          IList<Privobex.BuildMaster.Data.Tables.ResourceMonitorStates> resourceMonitorStates = DatabaseContext.ReadAndAdvance<Privobex.BuildMaster.Data.Tables.ResourceMonitorStates>(mResult);
          // Output values are copied after both reads.
          mResult.CopyOutputValues((ReadOnlySpan<GenericDbParameter>) p);
          return new DB.Outputs.ResourceMonitors_GetResourceMonitors()
          {
            ResourceMonitors_Extended = resourceMonitors,
            ResourceMonitorStates = resourceMonitorStates
          };
        }
      }

      /// <summary>
      /// Single-monitor read. The first set is reduced to its first row, or null when empty, and
      /// the second set gives the states as a list.
      /// </summary>
      public async Task<DB.Outputs.ResourceMonitors_GetResourceMonitor> ResourceMonitors_GetResourceMonitorAsync(
        int? ResourceMonitor_Id)
      {
        GenericDbParameter[] p = Context.ArgFactory.ResourceMonitors_GetResourceMonitor(ResourceMonitor_Id);
        using (IDbDataResult mResult = await this.ExecuteAsync(nameof (ResourceMonitors_GetResourceMonitor), p, DatabaseCommandReturnType.OutputParametersAndMultipleTables).ConfigureAwait(false))
        {
          // The first set is read fully into a list before the result advances; it is reduced
          // below.
          IList<Privobex.BuildMaster.Data.Tables.ResourceMonitors_Extended> tableResourceMonitors = await DatabaseContext.ReadAndAdvanceAsync<Privobex.BuildMaster.Data.Tables.ResourceMonitors_Extended>(mResult).ConfigureAwait(false);
          // FirstOrDefault works on the already-read list, so it does not disturb the result
          // position for the next read.
          Privobex.BuildMaster.Data.Tables.ResourceMonitors_Extended resourceMonitor = tableResourceMonitors.FirstOrDefault<Privobex.BuildMaster.Data.Tables.ResourceMonitors_Extended>();
          IList<Privobex.BuildMaster.Data.Tables.ResourceMonitorStates> resourceMonitorStates = await DatabaseContext.ReadAndAdvanceAsync<Privobex.BuildMaster.Data.Tables.ResourceMonitorStates>(mResult).ConfigureAwait(false);
          // Copied after both sets, as in the other multi-set reads.
          mResult.CopyOutputValues((ReadOnlySpan<GenericDbParameter>) p);
          return new DB.Outputs.ResourceMonitors_GetResourceMonitor()
          {
            ResourceMonitors_Extended = resourceMonitor,
            ResourceMonitorStates = resourceMonitorStates
          };
        }
      }

      /// <summary>
      /// Blocking form, reducing the first set inline.
      /// </summary>
      public DB.Outputs.ResourceMonitors_GetResourceMonitor ResourceMonitors_GetResourceMonitor(
        int? ResourceMonitor_Id)
      {
        GenericDbParameter[] p = Context.ArgFactory.ResourceMonitors_GetResourceMonitor(ResourceMonitor_Id);
        using (IDbDataResult mResult = this.Execute(nameof (ResourceMonitors_GetResourceMonitor), p, DatabaseCommandReturnType.OutputParametersAndMultipleTables))
        {
          // Rows beyond the first are ignored.
          Privobex.BuildMaster.Data.Tables.ResourceMonitors_Extended resourceMonitor = DatabaseContext.ReadAndAdvance<Privobex.BuildMaster.Data.Tables.ResourceMonitors_Extended>(mResult).FirstOrDefault<Privobex.BuildMaster.Data.Tables.ResourceMonitors_Extended>();
          IList<Privobex.BuildMaster.Data.Tables.ResourceMonitorStates> resourceMonitorStates = DatabaseContext.ReadAndAdvance<Privobex.BuildMaster.Data.Tables.ResourceMonitorStates>(mResult);
          mResult.CopyOutputValues((ReadOnlySpan<GenericDbParameter>) p);
          return new DB.Outputs.ResourceMonitors_GetResourceMonitor()
          {
            ResourceMonitors_Extended = resourceMonitor,
            ResourceMonitorStates = resourceMonitorStates
          };
        }
      }

      /// <summary>
      /// Returns an int? from the procedure. ResourceMonitor_Id is optional and last; the trailing
      /// 5 equals its zero-based position among the six arguments, the same value the synchronous
      /// form passes. Inactive_Indicator is a nullable YNIndicator passed through unchanged.
      /// </summary>
      public Task<int?> ResourceMonitors_CreateOrUpdateResourceMonitorAsync(
        string ResourceMonitor_Configuration,
        string Trigger_Configuration,
        int? Application_Id,
        int? SecureResource_Id,
        YNIndicator? Inactive_Indicator,
        int? ResourceMonitor_Id = null)
      {
        return this.ExecuteScalarAsync<int?>(nameof (ResourceMonitors_CreateOrUpdateResourceMonitor), Context.ArgFactory.ResourceMonitors_CreateOrUpdateResourceMonitor(ResourceMonitor_Configuration, Trigger_Configuration, Application_Id, SecureResource_Id, Inactive_Indicator, ResourceMonitor_Id), 5);
      }

      /// <summary>
      /// Blocking create-or-update with the same arguments and trailing 5.
      /// </summary>
      public int? ResourceMonitors_CreateOrUpdateResourceMonitor(
        string ResourceMonitor_Configuration,
        string Trigger_Configuration,
        int? Application_Id,
        int? SecureResource_Id,
        YNIndicator? Inactive_Indicator,
        int? ResourceMonitor_Id = null)
      {
        return this.ExecuteScalar<int?>(nameof (ResourceMonitors_CreateOrUpdateResourceMonitor), Context.ArgFactory.ResourceMonitors_CreateOrUpdateResourceMonitor(ResourceMonitor_Configuration, Trigger_Configuration, Application_Id, SecureResource_Id, Inactive_Indicator, ResourceMonitor_Id), 5);
      }

      /// <summary>
      /// Deletes by monitor id with no result read.
      /// </summary>
      public Task ResourceMonitors_DeleteResourceMonitorAsync(int? ResourceMonitor_Id)
      {
        return this.ExecuteNonQueryAsync(nameof (ResourceMonitors_DeleteResourceMonitor), Context.ArgFactory.ResourceMonitors_DeleteResourceMonitor(ResourceMonitor_Id));
      }

      /// <summary>
      /// Synchronous delete.
      /// </summary>
      public void ResourceMonitors_DeleteResourceMonitor(int? ResourceMonitor_Id)
      {
        this.ExecuteNonQuery(nameof (ResourceMonitors_DeleteResourceMonitor), Context.ArgFactory.ResourceMonitors_DeleteResourceMonitor(ResourceMonitor_Id));
      }
    }
  }
}
