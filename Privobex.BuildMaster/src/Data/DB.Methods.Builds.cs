/*
 * Wraps stored procedures for builds, executions, promotions and test results as methods on the
 * nested DB.Context class. Each method builds its parameters through ArgFactory and passes them,
 * with the procedure name, to a Context helper picked by result shape: EnumerateTable or
 * ExecuteTableAsync for row lists, ExecuteRow(Async) for one nullable row, ExecuteScalar(Async)
 * for a nullable number, and ExecuteNonQuery(Async) when nothing comes back. Apart from
 * Builds_GetBuildOverviewAsync, operations come in synchronous and asynchronous pairs that pass
 * the same procedure name and arguments, so an edit to one must be copied to its twin.
 * Builds_GetBuildOverviewAsync alone reads twelve result sets from one reader.
 */
using System.Data.Common;
using System.Collections;
using Privobex.Data;
using Privobex.Diagnostics;

#nullable enable

namespace Privobex.BuildMaster.Data
{
  static partial class DB
  {
    partial class Context
    {
      /// <summary>
      /// Async-only operation with no synchronous twin: a single procedure call fills all twelve
      /// tables of the returned overview, so callers get a build together with its variables,
      /// artifacts, containers, packages, executions, promotions, approvals, scheduled promotions
      /// and environments in one round trip.
      /// </summary>
      public async System.Threading.Tasks.Task<DB.Outputs.Builds_GetBuildOverview> Builds_GetBuildOverviewAsync(System.Int32? Build_Id)
      {
        // The parameter set is kept in a local rather than built inline, because the same object
        // is needed again after reading, when output values are copied back into it.
        var parameters = ArgFactory.Builds_GetBuildOverview(Build_Id);
        
        // TableSet asks for a reader over several result sets instead of a single table. The
        // reader is obtained before the try block, so if ExecuteAsync itself throws there is no
        // reader yet and nothing for the finally block to dispose. ConfigureAwait(false) lets the
        // continuation run without returning to the caller's captured context.
        var reader = await this.ExecuteAsync(
          procedureName: "Builds_GetBuildOverview",
          parameters: parameters,
          returnType: DatabaseCommandReturnType.TableSet
        ).ConfigureAwait(false);

        // The finally block disposes the reader whether all twelve reads succeed or one of them
        // throws partway through.
        try
        {
          // Each ReadAndAdvanceAsync call reads the reader's current result set into a list of the
          // given row type and then moves to the next set. The code ties a result set to a row
          // type only by the order of these calls, so the sequence here must match the order in
          // which the procedure returns its sets.
          var tableBuilds_Extended = await DatabaseContext.ReadAndAdvanceAsync<Tables.Builds_Extended>(reader).ConfigureAwait(false);
          // Second result set. Inserting, removing or swapping a read anywhere in this sequence
          // shifts every later set onto the wrong row type.
          var tableBuildVariables = await DatabaseContext.ReadAndAdvanceAsync<Tables.BuildVariables>(reader).ConfigureAwait(false);
          // Third set: artifact rows for the build, read only after the variables set has been
          // consumed.
          var tableBuildArtifacts_Extended = await DatabaseContext.ReadAndAdvanceAsync<Tables.BuildArtifacts_Extended>(reader).ConfigureAwait(false);
          // Fourth set, mapped to container rows purely by its position after artifacts.
          var tableContainers_Extended = await DatabaseContext.ReadAndAdvanceAsync<Tables.Containers_Extended>(reader).ConfigureAwait(false);
          // Fifth set, read as package rows.
          var tablePackages_Extended = await DatabaseContext.ReadAndAdvanceAsync<Tables.Packages_Extended>(reader).ConfigureAwait(false);
          // Sixth set. Target executions come before deployment executions here, and the two must
          // stay in that order to match the procedure's output.
          var tablePipelineStageTargetExecutions_Extended = await DatabaseContext.ReadAndAdvanceAsync<Tables.PipelineStageTargetExecutions_Extended>(reader).ConfigureAwait(false);
          // Seventh set, read as stage deployment execution rows.
          var tablePipelineStageDeploymentExecutions_Extended = await DatabaseContext.ReadAndAdvanceAsync<Tables.PipelineStageDeploymentExecutions_Extended>(reader).ConfigureAwait(false);
          // Eighth set, read as build execution rows.
          var tableBuildExecutions_Extended = await DatabaseContext.ReadAndAdvanceAsync<Tables.BuildExecutions_Extended>(reader).ConfigureAwait(false);
          // Ninth set, read as promotion rows.
          var tableBuildPromotions_Extended = await DatabaseContext.ReadAndAdvanceAsync<Tables.BuildPromotions_Extended>(reader).ConfigureAwait(false);
          // Tenth set, read as received approvals.
          var tableBuildApprovalsReceived_Extended = await DatabaseContext.ReadAndAdvanceAsync<Tables.BuildApprovalsReceived_Extended>(reader).ConfigureAwait(false);
          // Eleventh set, read as scheduled promotions.
          var tableBuildPromotionsScheduled_Extended = await DatabaseContext.ReadAndAdvanceAsync<Tables.BuildPromotionsScheduled_Extended>(reader).ConfigureAwait(false);
          // Twelfth and last read. After it every result set the method expects has been consumed,
          // which is what the next step relies on.
          var tableEnvironments_Extended = await DatabaseContext.ReadAndAdvanceAsync<Tables.Environments_Extended>(reader).ConfigureAwait(false);
          
          // Runs only after all twelve reads, so output values are copied into the parameter set
          // once the result sets have been consumed. Moving this call above the reads would copy
          // them while the result sets are still pending.
          reader.CopyOutputValues(parameters);
        
          // Each property receives the table read for its matching row type. Because every table
          // has a distinct element type, assigning one to the wrong property would fail to compile
          // rather than silently mix rows.
          return new Outputs.Builds_GetBuildOverview {
            Builds_Extended = tableBuilds_Extended,
            BuildVariables = tableBuildVariables,
            BuildArtifacts_Extended = tableBuildArtifacts_Extended,
            Containers_Extended = tableContainers_Extended,
            Packages_Extended = tablePackages_Extended,
            PipelineStageTargetExecutions_Extended = tablePipelineStageTargetExecutions_Extended,
            PipelineStageDeploymentExecutions_Extended = tablePipelineStageDeploymentExecutions_Extended,
            BuildExecutions_Extended = tableBuildExecutions_Extended,
            BuildPromotions_Extended = tableBuildPromotions_Extended,
            BuildApprovalsReceived_Extended = tableBuildApprovalsReceived_Extended,
            BuildPromotionsScheduled_Extended = tableBuildPromotionsScheduled_Extended,
            Environments_Extended = tableEnvironments_Extended
          };
        }
        finally
        {
          // The null-conditional call guards the dispose. Since this runs in finally, the reader
          // is released even when a read or the output copy throws, and the exception still
          // reaches the caller through the returned task.
          reader?.Dispose();
        }
      }

      /// <summary>
      /// Returns Builds_Extended rows.
      /// </summary>
      public System.Collections.Generic.IEnumerable<Tables.Builds_Extended> Builds_GetBuilds(
        System.Int32? Application_Id,
        System.String? Release_Number = null,
        System.String? BuildStatus_Name = null,
        System.Int32? Build_Count = null)
      {
        // Synchronous form returns an IEnumerable, while the async twin returns an IList. Every
        // filter except Application_Id defaults to null and is forwarded as null. Named arguments
        // bind by name, so reordering ArgFactory's parameters would not break this call.
        return this.EnumerateTable<Tables.Builds_Extended>(
          procedureName: "Builds_GetBuilds",
          parameters: ArgFactory.Builds_GetBuilds(
            Application_Id: Application_Id,
            Release_Number: Release_Number,
            BuildStatus_Name: BuildStatus_Name,
            Build_Count: Build_Count
          )
        );
      }

      /// <inheritdoc cref="Builds_GetBuilds"/>
      public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Builds_Extended>> Builds_GetBuildsAsync(
        System.Int32? Application_Id,
        System.String? Release_Number = null,
        System.String? BuildStatus_Name = null,
        System.Int32? Build_Count = null)
      {
        // Not marked async: the task from ExecuteTableAsync is returned directly. If ArgFactory
        // throws while building the parameters, the exception is thrown at the call itself rather
        // than being stored in the returned task.
        return this.ExecuteTableAsync<Tables.Builds_Extended>(
          procedureName: "Builds_GetBuilds",
          parameters: ArgFactory.Builds_GetBuilds(
            Application_Id: Application_Id,
            Release_Number: Release_Number,
            BuildStatus_Name: BuildStatus_Name,
            Build_Count: Build_Count
          )
        );
      }

      /// <summary>
      /// Returns Builds_Extended rows.
      /// </summary>
      public System.Collections.Generic.IEnumerable<Tables.Builds_Extended> Builds_GetBuildsForRelease(
        System.Int32? Release_Id,
        System.String? BuildStatus_Name = null,
        System.Int32? Build_Count = null)
      {
        // Same row type as Builds_GetBuilds, but filtered by Release_Id instead of Application_Id
        // and Release_Number. Status and count are optional and default to null.
        return this.EnumerateTable<Tables.Builds_Extended>(
          procedureName: "Builds_GetBuildsForRelease",
          parameters: ArgFactory.Builds_GetBuildsForRelease(
            Release_Id: Release_Id,
            BuildStatus_Name: BuildStatus_Name,
            Build_Count: Build_Count
          )
        );
      }

      /// <inheritdoc cref="Builds_GetBuildsForRelease"/>
      public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Builds_Extended>> Builds_GetBuildsForReleaseAsync(
        System.Int32? Release_Id,
        System.String? BuildStatus_Name = null,
        System.Int32? Build_Count = null)
      {
        // Async twin of Builds_GetBuildsForRelease, returning an IList. Its arguments must stay
        // identical to the synchronous form so both overloads query the same way.
        return this.ExecuteTableAsync<Tables.Builds_Extended>(
          procedureName: "Builds_GetBuildsForRelease",
          parameters: ArgFactory.Builds_GetBuildsForRelease(
            Release_Id: Release_Id,
            BuildStatus_Name: BuildStatus_Name,
            Build_Count: Build_Count
          )
        );
      }

      /// <summary>
      /// Returns Builds_Extended rows.
      /// </summary>
      public System.Collections.Generic.IEnumerable<Tables.Builds_Extended> Builds_GetBuildsWithGitInfo(
        System.Int32? Application_Id,
        System.String GitRepository_Name,
        System.String? GitBranch_Name = null,
        System.Byte[]? GitCommit_Hash = null,
        System.Int32? Max_Count = null)
      {
        // GitRepository_Name is the only non-nullable parameter, so a repository must always be
        // named. Branch, commit hash and Max_Count are optional and default to null. The commit
        // hash is a byte array and is handed to ArgFactory as given, not as text.
        return this.EnumerateTable<Tables.Builds_Extended>(
          procedureName: "Builds_GetBuildsWithGitInfo",
          parameters: ArgFactory.Builds_GetBuildsWithGitInfo(
            Application_Id: Application_Id,
            GitRepository_Name: GitRepository_Name,
            GitBranch_Name: GitBranch_Name,
            GitCommit_Hash: GitCommit_Hash,
            Max_Count: Max_Count
          )
        );
      }

      /// <inheritdoc cref="Builds_GetBuildsWithGitInfo"/>
      public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Builds_Extended>> Builds_GetBuildsWithGitInfoAsync(
        System.Int32? Application_Id,
        System.String GitRepository_Name,
        System.String? GitBranch_Name = null,
        System.Byte[]? GitCommit_Hash = null,
        System.Int32? Max_Count = null)
      {
        // Async twin of Builds_GetBuildsWithGitInfo. A change to the repository, branch or hash
        // filters has to be made here as well.
        return this.ExecuteTableAsync<Tables.Builds_Extended>(
          procedureName: "Builds_GetBuildsWithGitInfo",
          parameters: ArgFactory.Builds_GetBuildsWithGitInfo(
            Application_Id: Application_Id,
            GitRepository_Name: GitRepository_Name,
            GitBranch_Name: GitBranch_Name,
            GitCommit_Hash: GitCommit_Hash,
            Max_Count: Max_Count
          )
        );
      }

      /// <summary>
      /// Returns PipelineStageTargetExecutions_Extended rows.
      /// </summary>
      public System.Collections.Generic.IEnumerable<Tables.PipelineStageTargetExecutions_Extended> Builds_GetExecutionsInProgress(
        System.Int32? Application_Id = null)
      {
        // Application_Id is optional here, unlike in the build listings. Calling with no argument
        // passes null to the factory.
        return this.EnumerateTable<Tables.PipelineStageTargetExecutions_Extended>(
          procedureName: "Builds_GetExecutionsInProgress",
          parameters: ArgFactory.Builds_GetExecutionsInProgress(
            Application_Id: Application_Id
          )
        );
      }

      /// <inheritdoc cref="Builds_GetExecutionsInProgress"/>
      public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.PipelineStageTargetExecutions_Extended>> Builds_GetExecutionsInProgressAsync(
        System.Int32? Application_Id = null)
      {
        // Async twin returning an IList of target execution rows, with the same optional
        // Application_Id.
        return this.ExecuteTableAsync<Tables.PipelineStageTargetExecutions_Extended>(
          procedureName: "Builds_GetExecutionsInProgress",
          parameters: ArgFactory.Builds_GetExecutionsInProgress(
            Application_Id: Application_Id
          )
        );
      }

      /// <summary>
      /// Returns a PipelineStageTargetExecutions_Extended row.
      /// </summary>
      public Tables.PipelineStageTargetExecutions_Extended? Builds_GetPipelineStageTargetExecution(
        System.Int32? Execution_Id)
      {
        // ExecuteRow yields a nullable row, so callers must handle null when no execution matches
        // Execution_Id.
        return this.ExecuteRow<Tables.PipelineStageTargetExecutions_Extended>(
          procedureName: "Builds_GetPipelineStageTargetExecution",
          parameters: ArgFactory.Builds_GetPipelineStageTargetExecution(
            Execution_Id: Execution_Id
          )
        );
      }

      /// <inheritdoc cref="Builds_GetPipelineStageTargetExecution"/>
      public System.Threading.Tasks.Task<Tables.PipelineStageTargetExecutions_Extended?> Builds_GetPipelineStageTargetExecutionAsync(
        System.Int32? Execution_Id)
      {
        // Async twin of the single-row lookup. The awaited result is also nullable.
        return this.ExecuteRowAsync<Tables.PipelineStageTargetExecutions_Extended>(
          procedureName: "Builds_GetPipelineStageTargetExecution",
          parameters: ArgFactory.Builds_GetPipelineStageTargetExecution(
            Execution_Id: Execution_Id
          )
        );
      }

      /// <summary>
      /// Returns a Builds_Extended row.
      /// </summary>
      public Tables.Builds_Extended? Builds_GetPreviousDeployedBuild(
        System.Int32? Build_Id)
      {
        // Looks up one build row from a Build_Id. The result type is nullable, so a build with no
        // earlier deployed build gives callers a null to check.
        return this.ExecuteRow<Tables.Builds_Extended>(
          procedureName: "Builds_GetPreviousDeployedBuild",
          parameters: ArgFactory.Builds_GetPreviousDeployedBuild(
            Build_Id: Build_Id
          )
        );
      }

      /// <inheritdoc cref="Builds_GetPreviousDeployedBuild"/>
      public System.Threading.Tasks.Task<Tables.Builds_Extended?> Builds_GetPreviousDeployedBuildAsync(
        System.Int32? Build_Id)
      {
        // Async twin of Builds_GetPreviousDeployedBuild, with the same nullable row result.
        return this.ExecuteRowAsync<Tables.Builds_Extended>(
          procedureName: "Builds_GetPreviousDeployedBuild",
          parameters: ArgFactory.Builds_GetPreviousDeployedBuild(
            Build_Id: Build_Id
          )
        );
      }

      /// <summary>
      /// Returns a BuildPromotions_Extended row.
      /// </summary>
      public Tables.BuildPromotions_Extended? Builds_GetPromotion(
        System.Int32? Promotion_Id)
      {
        // Single promotion looked up by Promotion_Id. Callers must handle a null row.
        return this.ExecuteRow<Tables.BuildPromotions_Extended>(
          procedureName: "Builds_GetPromotion",
          parameters: ArgFactory.Builds_GetPromotion(
            Promotion_Id: Promotion_Id
          )
        );
      }

      /// <inheritdoc cref="Builds_GetPromotion"/>
      public System.Threading.Tasks.Task<Tables.BuildPromotions_Extended?> Builds_GetPromotionAsync(
        System.Int32? Promotion_Id)
      {
        // Async twin of Builds_GetPromotion.
        return this.ExecuteRowAsync<Tables.BuildPromotions_Extended>(
          procedureName: "Builds_GetPromotion",
          parameters: ArgFactory.Builds_GetPromotion(
            Promotion_Id: Promotion_Id
          )
        );
      }

      /// <summary>
      /// Returns BuildPromotions_Extended rows.
      /// </summary>
      public System.Collections.Generic.IEnumerable<Tables.BuildPromotions_Extended> Builds_GetPromotions(
        System.Int32? Build_Id)
      {
        // Lists every promotion row for one build, whereas Builds_GetPromotion fetches a single
        // promotion by its own id.
        return this.EnumerateTable<Tables.BuildPromotions_Extended>(
          procedureName: "Builds_GetPromotions",
          parameters: ArgFactory.Builds_GetPromotions(
            Build_Id: Build_Id
          )
        );
      }

      /// <inheritdoc cref="Builds_GetPromotions"/>
      public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.BuildPromotions_Extended>> Builds_GetPromotionsAsync(
        System.Int32? Build_Id)
      {
        // Async twin of Builds_GetPromotions, returning an IList.
        return this.ExecuteTableAsync<Tables.BuildPromotions_Extended>(
          procedureName: "Builds_GetPromotions",
          parameters: ArgFactory.Builds_GetPromotions(
            Build_Id: Build_Id
          )
        );
      }

      /// <summary>
      /// Returns PipelineStageTargetExecutions_Extended rows.
      /// </summary>
      public System.Collections.Generic.IEnumerable<Tables.PipelineStageTargetExecutions_Extended> Builds_GetRecentDeployments(
        System.Int32? Execution_Count)
      {
        // Execution_Count is a required nullable argument: it has no default, so callers must pass
        // it explicitly, null included.
        return this.EnumerateTable<Tables.PipelineStageTargetExecutions_Extended>(
          procedureName: "Builds_GetRecentDeployments",
          parameters: ArgFactory.Builds_GetRecentDeployments(
            Execution_Count: Execution_Count
          )
        );
      }

      /// <inheritdoc cref="Builds_GetRecentDeployments"/>
      public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.PipelineStageTargetExecutions_Extended>> Builds_GetRecentDeploymentsAsync(
        System.Int32? Execution_Count)
      {
        // Async twin of Builds_GetRecentDeployments. It returns the same target execution row type
        // as the in-progress and stage-target queries.
        return this.ExecuteTableAsync<Tables.PipelineStageTargetExecutions_Extended>(
          procedureName: "Builds_GetRecentDeployments",
          parameters: ArgFactory.Builds_GetRecentDeployments(
            Execution_Count: Execution_Count
          )
        );
      }

      /// <summary>
      /// Returns PipelineStageDeploymentExecutions_Extended rows.
      /// </summary>
      public System.Collections.Generic.IEnumerable<Tables.PipelineStageDeploymentExecutions_Extended> Builds_GetStageExecutions(
        System.Int32? Build_Id)
      {
        // Returns stage deployment executions, a different row type from the target executions
        // listed by the neighbouring methods.
        return this.EnumerateTable<Tables.PipelineStageDeploymentExecutions_Extended>(
          procedureName: "Builds_GetStageExecutions",
          parameters: ArgFactory.Builds_GetStageExecutions(
            Build_Id: Build_Id
          )
        );
      }

      /// <inheritdoc cref="Builds_GetStageExecutions"/>
      public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.PipelineStageDeploymentExecutions_Extended>> Builds_GetStageExecutionsAsync(
        System.Int32? Build_Id)
      {
        // Async twin of Builds_GetStageExecutions.
        return this.ExecuteTableAsync<Tables.PipelineStageDeploymentExecutions_Extended>(
          procedureName: "Builds_GetStageExecutions",
          parameters: ArgFactory.Builds_GetStageExecutions(
            Build_Id: Build_Id
          )
        );
      }

      /// <summary>
      /// Returns PipelineStageTargetExecutions_Extended rows.
      /// </summary>
      public System.Collections.Generic.IEnumerable<Tables.PipelineStageTargetExecutions_Extended> Builds_GetStageTargetExecutions(
        System.Int32? Application_Id,
        System.String Release_Number,
        System.String Build_Number,
        System.Int32? Build_Id,
        System.String? PipelineStage_Name = null,
        System.Int32? Execution_Count = null,
        System.String? ExecutionStatus_Code = null)
      {
        // The first four parameters have no defaults, so callers must always pass them.
        // Release_Number and Build_Number are non-nullable strings, while Build_Id may be null.
        // Stage name, count and status code are optional filters that default to null.
        return this.EnumerateTable<Tables.PipelineStageTargetExecutions_Extended>(
          procedureName: "Builds_GetStageTargetExecutions",
          parameters: ArgFactory.Builds_GetStageTargetExecutions(
            Application_Id: Application_Id,
            Release_Number: Release_Number,
            Build_Number: Build_Number,
            Build_Id: Build_Id,
            PipelineStage_Name: PipelineStage_Name,
            Execution_Count: Execution_Count,
            ExecutionStatus_Code: ExecutionStatus_Code
          )
        );
      }

      /// <inheritdoc cref="Builds_GetStageTargetExecutions"/>
      public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.PipelineStageTargetExecutions_Extended>> Builds_GetStageTargetExecutionsAsync(
        System.Int32? Application_Id,
        System.String Release_Number,
        System.String Build_Number,
        System.Int32? Build_Id,
        System.String? PipelineStage_Name = null,
        System.Int32? Execution_Count = null,
        System.String? ExecutionStatus_Code = null)
      {
        // Async twin taking the same seven arguments. Both overloads must change together if a
        // filter is added.
        return this.ExecuteTableAsync<Tables.PipelineStageTargetExecutions_Extended>(
          procedureName: "Builds_GetStageTargetExecutions",
          parameters: ArgFactory.Builds_GetStageTargetExecutions(
            Application_Id: Application_Id,
            Release_Number: Release_Number,
            Build_Number: Build_Number,
            Build_Id: Build_Id,
            PipelineStage_Name: PipelineStage_Name,
            Execution_Count: Execution_Count,
            ExecutionStatus_Code: ExecutionStatus_Code
          )
        );
      }

      /// <summary>
      /// Imports a build.
      /// </summary>
      public System.Int32? Builds_ImportBuild(
        System.Int32? Release_Id,
        System.Int32? Application_Id,
        System.String Build_Number,
        System.String BuildStatus_Name,
        System.String Rejection_Notes,
        System.String CreatedBy_User_Name,
        System.DateTime? CreatedOn_Date,
        System.String ModifiedBy_User_Name,
        System.DateTime? ModifiedOn_Date,
        System.String RejectedBy_User_Name,
        System.DateTime? Rejected_Date,
        System.Int32? Build_Sequence,
        System.String Furthest_PipelineStage_Name,
        System.Int32? Build_Id = null)
      {
        // Every field of the imported build is passed in; only Build_Id has a default, null, so
        // callers can leave it out. The nullable Int32 scalar is returned unchanged to the caller,
        // who must handle null. Both overloads pass the same trailing constant after the
        // arguments.
        return this.ExecuteScalar<System.Int32?>(
          "Builds_ImportBuild",
          ArgFactory.Builds_ImportBuild(
            Release_Id: Release_Id,
            Application_Id: Application_Id,
            Build_Number: Build_Number,
            BuildStatus_Name: BuildStatus_Name,
            Rejection_Notes: Rejection_Notes,
            CreatedBy_User_Name: CreatedBy_User_Name,
            CreatedOn_Date: CreatedOn_Date,
            ModifiedBy_User_Name: ModifiedBy_User_Name,
            ModifiedOn_Date: ModifiedOn_Date,
            RejectedBy_User_Name: RejectedBy_User_Name,
            Rejected_Date: Rejected_Date,
            Build_Sequence: Build_Sequence,
            Furthest_PipelineStage_Name: Furthest_PipelineStage_Name,
            Build_Id: Build_Id
          ),
          13
        );
      }

      /// <inheritdoc cref="Builds_ImportBuild"/>
      public System.Threading.Tasks.Task<System.Int32?> Builds_ImportBuildAsync(
        System.Int32? Release_Id,
        System.Int32? Application_Id,
        System.String Build_Number,
        System.String BuildStatus_Name,
        System.String Rejection_Notes,
        System.String CreatedBy_User_Name,
        System.DateTime? CreatedOn_Date,
        System.String ModifiedBy_User_Name,
        System.DateTime? ModifiedOn_Date,
        System.String RejectedBy_User_Name,
        System.DateTime? Rejected_Date,
        System.Int32? Build_Sequence,
        System.String Furthest_PipelineStage_Name,
        System.Int32? Build_Id = null)
      {
        // Async twin of Builds_ImportBuild. It passes the same fourteen named arguments and the
        // same trailing constant as the synchronous form.
        return this.ExecuteScalarAsync<System.Int32?>(
          "Builds_ImportBuild",
          ArgFactory.Builds_ImportBuild(
            Release_Id: Release_Id,
            Application_Id: Application_Id,
            Build_Number: Build_Number,
            BuildStatus_Name: BuildStatus_Name,
            Rejection_Notes: Rejection_Notes,
            CreatedBy_User_Name: CreatedBy_User_Name,
            CreatedOn_Date: CreatedOn_Date,
            ModifiedBy_User_Name: ModifiedBy_User_Name,
            ModifiedOn_Date: ModifiedOn_Date,
            RejectedBy_User_Name: RejectedBy_User_Name,
            Rejected_Date: Rejected_Date,
            Build_Sequence: Build_Sequence,
            Furthest_PipelineStage_Name: Furthest_PipelineStage_Name,
            Build_Id: Build_Id
          ),
          13
        );
      }

      /// <summary>
      /// Imports a build execution.
      /// </summary>
      public System.Int32? Builds_ImportBuildExecution(
        System.DateTime? Start_Date,
        System.DateTime? End_Date,
        System.String ExecutionStatus_Code,
        System.String ExecutionRunState_Code,
        System.String CreatedBy_User_Name,
        System.DateTime? CreatedOn_Date,
        System.String CanceledBy_User_Name,
        System.DateTime? CanceledOn_Date,
        System.Int32? Environment_Id,
        System.Int32? Promotion_Id,
        System.String Plan_Name,
        System.Int32? PipelineStageTarget_Index,
        System.Int32? Execution_Id = null)
      {
        // Imports an execution from explicit dates, status and run-state codes, user names,
        // environment, promotion, plan name and stage target index. Only Execution_Id is optional,
        // defaulting to null. The nullable Int32 scalar is the result.
        return this.ExecuteScalar<System.Int32?>(
          "Builds_ImportBuildExecution",
          ArgFactory.Builds_ImportBuildExecution(
            Start_Date: Start_Date,
            End_Date: End_Date,
            ExecutionStatus_Code: ExecutionStatus_Code,
            ExecutionRunState_Code: ExecutionRunState_Code,
            CreatedBy_User_Name: CreatedBy_User_Name,
            CreatedOn_Date: CreatedOn_Date,
            CanceledBy_User_Name: CanceledBy_User_Name,
            CanceledOn_Date: CanceledOn_Date,
            Environment_Id: Environment_Id,
            Promotion_Id: Promotion_Id,
            Plan_Name: Plan_Name,
            PipelineStageTarget_Index: PipelineStageTarget_Index,
            Execution_Id: Execution_Id
          ),
          12
        );
      }

      /// <inheritdoc cref="Builds_ImportBuildExecution"/>
      public System.Threading.Tasks.Task<System.Int32?> Builds_ImportBuildExecutionAsync(
        System.DateTime? Start_Date,
        System.DateTime? End_Date,
        System.String ExecutionStatus_Code,
        System.String ExecutionRunState_Code,
        System.String CreatedBy_User_Name,
        System.DateTime? CreatedOn_Date,
        System.String CanceledBy_User_Name,
        System.DateTime? CanceledOn_Date,
        System.Int32? Environment_Id,
        System.Int32? Promotion_Id,
        System.String Plan_Name,
        System.Int32? PipelineStageTarget_Index,
        System.Int32? Execution_Id = null)
      {
        // Async twin of Builds_ImportBuildExecution. Arguments and the trailing constant mirror
        // the synchronous form exactly.
        return this.ExecuteScalarAsync<System.Int32?>(
          "Builds_ImportBuildExecution",
          ArgFactory.Builds_ImportBuildExecution(
            Start_Date: Start_Date,
            End_Date: End_Date,
            ExecutionStatus_Code: ExecutionStatus_Code,
            ExecutionRunState_Code: ExecutionRunState_Code,
            CreatedBy_User_Name: CreatedBy_User_Name,
            CreatedOn_Date: CreatedOn_Date,
            CanceledBy_User_Name: CanceledBy_User_Name,
            CanceledOn_Date: CanceledOn_Date,
            Environment_Id: Environment_Id,
            Promotion_Id: Promotion_Id,
            Plan_Name: Plan_Name,
            PipelineStageTarget_Index: PipelineStageTarget_Index,
            Execution_Id: Execution_Id
          ),
          12
        );
      }

      /// <summary>
      /// Initiates an execution.
      /// </summary>
      public System.Int32? Builds_InitiateBuildExecution(
        System.Int32? Promotion_Id,
        System.String Plan_Name,
        System.DateTime? Start_Date,
        System.String Environment_Name,
        System.Int32? PipelineStageTarget_Index,
        System.Int32? PipelineStageDeploymentExecution_Id,
        System.Int32? Execution_Id = null)
      {
        // Starts an execution for a promotion, identifying the environment by name rather than by
        // id, unlike the import above. Execution_Id defaults to null, and the nullable Int32
        // scalar is returned to the caller.
        return this.ExecuteScalar<System.Int32?>(
          "Builds_InitiateBuildExecution",
          ArgFactory.Builds_InitiateBuildExecution(
            Promotion_Id: Promotion_Id,
            Plan_Name: Plan_Name,
            Start_Date: Start_Date,
            Environment_Name: Environment_Name,
            PipelineStageTarget_Index: PipelineStageTarget_Index,
            PipelineStageDeploymentExecution_Id: PipelineStageDeploymentExecution_Id,
            Execution_Id: Execution_Id
          ),
          6
        );
      }

      /// <inheritdoc cref="Builds_InitiateBuildExecution"/>
      public System.Threading.Tasks.Task<System.Int32?> Builds_InitiateBuildExecutionAsync(
        System.Int32? Promotion_Id,
        System.String Plan_Name,
        System.DateTime? Start_Date,
        System.String Environment_Name,
        System.Int32? PipelineStageTarget_Index,
        System.Int32? PipelineStageDeploymentExecution_Id,
        System.Int32? Execution_Id = null)
      {
        // Async twin of Builds_InitiateBuildExecution. Its seven named arguments and trailing
        // constant must stay in step with the synchronous version.
        return this.ExecuteScalarAsync<System.Int32?>(
          "Builds_InitiateBuildExecution",
          ArgFactory.Builds_InitiateBuildExecution(
            Promotion_Id: Promotion_Id,
            Plan_Name: Plan_Name,
            Start_Date: Start_Date,
            Environment_Name: Environment_Name,
            PipelineStageTarget_Index: PipelineStageTarget_Index,
            PipelineStageDeploymentExecution_Id: PipelineStageDeploymentExecution_Id,
            Execution_Id: Execution_Id
          ),
          6
        );
      }

      /// <summary>
      /// Promotes a build.
      /// </summary>
      public System.Int32? Builds_PromoteBuild(
        System.Int32? Build_Id,
        System.String Comments_Text,
        Privobex.Data.YNIndicator? ForcePromotion_Indicator,
        System.String PromoteTo_PipelineStage_Name,
        Privobex.Data.YNIndicator? SetFurthestStage_Indicator = null,
        System.Int32? Promotion_Id = null)
      {
        // Force and set-furthest flags are nullable YNIndicator values, not booleans.
        // SetFurthestStage_Indicator and Promotion_Id default to null, while
        // ForcePromotion_Indicator must be passed even when null. The nullable Int32 scalar is the
        // result.
        return this.ExecuteScalar<System.Int32?>(
          "Builds_PromoteBuild",
          ArgFactory.Builds_PromoteBuild(
            Build_Id: Build_Id,
            Comments_Text: Comments_Text,
            ForcePromotion_Indicator: ForcePromotion_Indicator,
            PromoteTo_PipelineStage_Name: PromoteTo_PipelineStage_Name,
            SetFurthestStage_Indicator: SetFurthestStage_Indicator,
            Promotion_Id: Promotion_Id
          ),
          5
        );
      }

      /// <inheritdoc cref="Builds_PromoteBuild"/>
      public System.Threading.Tasks.Task<System.Int32?> Builds_PromoteBuildAsync(
        System.Int32? Build_Id,
        System.String Comments_Text,
        Privobex.Data.YNIndicator? ForcePromotion_Indicator,
        System.String PromoteTo_PipelineStage_Name,
        Privobex.Data.YNIndicator? SetFurthestStage_Indicator = null,
        System.Int32? Promotion_Id = null)
      {
        // Async twin of Builds_PromoteBuild, returning a task of the same nullable Int32.
        return this.ExecuteScalarAsync<System.Int32?>(
          "Builds_PromoteBuild",
          ArgFactory.Builds_PromoteBuild(
            Build_Id: Build_Id,
            Comments_Text: Comments_Text,
            ForcePromotion_Indicator: ForcePromotion_Indicator,
            PromoteTo_PipelineStage_Name: PromoteTo_PipelineStage_Name,
            SetFurthestStage_Indicator: SetFurthestStage_Indicator,
            Promotion_Id: Promotion_Id
          ),
          5
        );
      }

      /// <summary>
      /// Returns no result set.
      /// </summary>
      public void Builds_PurgeBuildData(
        System.Int32? Build_Id)
      {
        // Fire-and-return call: nothing is read back, so the method returns as soon as
        // ExecuteNonQuery does.
        this.ExecuteNonQuery(
          procedureName: "Builds_PurgeBuildData",
          parameters: ArgFactory.Builds_PurgeBuildData(
            Build_Id: Build_Id
          )
        );
      }

      /// <inheritdoc cref="Builds_PurgeBuildData"/>
      public System.Threading.Tasks.Task Builds_PurgeBuildDataAsync(
        System.Int32? Build_Id)
      {
        // Async twin returning a plain Task. Because the method isn't async, parameter-building
        // errors are thrown at the call rather than through the task.
        return this.ExecuteNonQueryAsync(
          procedureName: "Builds_PurgeBuildData",
          parameters: ArgFactory.Builds_PurgeBuildData(
            Build_Id: Build_Id
          )
        );
      }

      /// <summary>
      /// Returns the number of log messages deleted.
      /// </summary>
      public System.Int64? Builds_PurgeExecutionLogs(
        System.Int32? Build_Id,
        System.Int32? Environment_Id,
        System.String PipelineStage_Name,
        System.DateTime? Before_Date,
        System.Int64? LogMessagesDeleted_Count = null)
      {
        // Build, environment, stage name and cutoff date are all passed in. The result is an Int64
        // scalar, unlike the Int32 results of the import and promote calls, so callers must hold
        // it in a long. LogMessagesDeleted_Count defaults to null.
        return this.ExecuteScalar<System.Int64?>(
          "Builds_PurgeExecutionLogs",
          ArgFactory.Builds_PurgeExecutionLogs(
            Build_Id: Build_Id,
            Environment_Id: Environment_Id,
            PipelineStage_Name: PipelineStage_Name,
            Before_Date: Before_Date,
            LogMessagesDeleted_Count: LogMessagesDeleted_Count
          ),
          4
        );
      }

      /// <inheritdoc cref="Builds_PurgeExecutionLogs"/>
      public System.Threading.Tasks.Task<System.Int64?> Builds_PurgeExecutionLogsAsync(
        System.Int32? Build_Id,
        System.Int32? Environment_Id,
        System.String PipelineStage_Name,
        System.DateTime? Before_Date,
        System.Int64? LogMessagesDeleted_Count = null)
      {
        // Async twin of Builds_PurgeExecutionLogs, returning a task of a nullable Int64.
        return this.ExecuteScalarAsync<System.Int64?>(
          "Builds_PurgeExecutionLogs",
          ArgFactory.Builds_PurgeExecutionLogs(
            Build_Id: Build_Id,
            Environment_Id: Environment_Id,
            PipelineStage_Name: PipelineStage_Name,
            Before_Date: Before_Date,
            LogMessagesDeleted_Count: LogMessagesDeleted_Count
          ),
          4
        );
      }

      /// <summary>
      /// Returns no result set.
      /// </summary>
      public void Builds_RejectBuild(
        System.Int32? Build_Id,
        System.String? Rejection_Notes = null)
      {
        // Rejection_Notes is optional and forwarded as null when omitted. No result is read back.
        this.ExecuteNonQuery(
          procedureName: "Builds_RejectBuild",
          parameters: ArgFactory.Builds_RejectBuild(
            Build_Id: Build_Id,
            Rejection_Notes: Rejection_Notes
          )
        );
      }

      /// <inheritdoc cref="Builds_RejectBuild"/>
      public System.Threading.Tasks.Task Builds_RejectBuildAsync(
        System.Int32? Build_Id,
        System.String? Rejection_Notes = null)
      {
        // Async twin of Builds_RejectBuild.
        return this.ExecuteNonQueryAsync(
          procedureName: "Builds_RejectBuild",
          parameters: ArgFactory.Builds_RejectBuild(
            Build_Id: Build_Id,
            Rejection_Notes: Rejection_Notes
          )
        );
      }

      /// <summary>
      /// Sets the configuration that was used to build a Build.
      /// </summary>
      public void Builds_SetBuildConfig(
        System.Int32? Build_Id,
        System.String Build_Configuration)
      {
        // Both arguments are required. Build_Configuration is a non-nullable string handed to
        // ArgFactory unchanged.
        this.ExecuteNonQuery(
          procedureName: "Builds_SetBuildConfig",
          parameters: ArgFactory.Builds_SetBuildConfig(
            Build_Id: Build_Id,
            Build_Configuration: Build_Configuration
          )
        );
      }

      /// <inheritdoc cref="Builds_SetBuildConfig"/>
      public System.Threading.Tasks.Task Builds_SetBuildConfigAsync(
        System.Int32? Build_Id,
        System.String Build_Configuration)
      {
        // Async twin of Builds_SetBuildConfig.
        return this.ExecuteNonQueryAsync(
          procedureName: "Builds_SetBuildConfig",
          parameters: ArgFactory.Builds_SetBuildConfig(
            Build_Id: Build_Id,
            Build_Configuration: Build_Configuration
          )
        );
      }

      /// <summary>
      /// Returns no result set.
      /// </summary>
      public void Builds_SetBuildNumber(
        System.Int32? Build_Id,
        System.String Build_Number)
      {
        // Writes a new build number for a build. Nothing is returned to confirm the change.
        this.ExecuteNonQuery(
          procedureName: "Builds_SetBuildNumber",
          parameters: ArgFactory.Builds_SetBuildNumber(
            Build_Id: Build_Id,
            Build_Number: Build_Number
          )
        );
      }

      /// <inheritdoc cref="Builds_SetBuildNumber"/>
      public System.Threading.Tasks.Task Builds_SetBuildNumberAsync(
        System.Int32? Build_Id,
        System.String Build_Number)
      {
        // Async twin of Builds_SetBuildNumber.
        return this.ExecuteNonQueryAsync(
          procedureName: "Builds_SetBuildNumber",
          parameters: ArgFactory.Builds_SetBuildNumber(
            Build_Id: Build_Id,
            Build_Number: Build_Number
          )
        );
      }

      /// <summary>
      /// Returns no result set.
      /// </summary>
      public void Builds_SetCIInfo(
        System.Int32? Build_Id,
        System.String CIProject_Name,
        System.String CIBuild_Id)
      {
        // Both CI values are passed as strings, including CIBuild_Id, which is a string here
        // rather than an integer like Build_Id.
        this.ExecuteNonQuery(
          procedureName: "Builds_SetCIInfo",
          parameters: ArgFactory.Builds_SetCIInfo(
            Build_Id: Build_Id,
            CIProject_Name: CIProject_Name,
            CIBuild_Id: CIBuild_Id
          )
        );
      }

      /// <inheritdoc cref="Builds_SetCIInfo"/>
      public System.Threading.Tasks.Task Builds_SetCIInfoAsync(
        System.Int32? Build_Id,
        System.String CIProject_Name,
        System.String CIBuild_Id)
      {
        // Async twin of Builds_SetCIInfo.
        return this.ExecuteNonQueryAsync(
          procedureName: "Builds_SetCIInfo",
          parameters: ArgFactory.Builds_SetCIInfo(
            Build_Id: Build_Id,
            CIProject_Name: CIProject_Name,
            CIBuild_Id: CIBuild_Id
          )
        );
      }

      /// <summary>
      /// Sets Docker information for a build.
      /// </summary>
      public void Builds_SetDockerInfo(
        System.Int32? Build_Id,
        System.String DockerRepository_Name)
      {
        // Records only a repository name for the build, as a required non-nullable string.
        this.ExecuteNonQuery(
          procedureName: "Builds_SetDockerInfo",
          parameters: ArgFactory.Builds_SetDockerInfo(
            Build_Id: Build_Id,
            DockerRepository_Name: DockerRepository_Name
          )
        );
      }

      /// <inheritdoc cref="Builds_SetDockerInfo"/>
      public System.Threading.Tasks.Task Builds_SetDockerInfoAsync(
        System.Int32? Build_Id,
        System.String DockerRepository_Name)
      {
        // Async twin of Builds_SetDockerInfo.
        return this.ExecuteNonQueryAsync(
          procedureName: "Builds_SetDockerInfo",
          parameters: ArgFactory.Builds_SetDockerInfo(
            Build_Id: Build_Id,
            DockerRepository_Name: DockerRepository_Name
          )
        );
      }

      /// <summary>
      /// Returns no result set.
      /// </summary>
      public void Builds_SetGitInfo(
        System.Int32? Build_Id,
        System.String GitRepository_Name,
        System.String GitBranch_Name,
        System.Byte[] GitCommit_Hash)
      {
        // Unlike Builds_GetBuildsWithGitInfo, branch and commit hash are required here and
        // declared non-nullable. The hash travels as a byte array.
        this.ExecuteNonQuery(
          procedureName: "Builds_SetGitInfo",
          parameters: ArgFactory.Builds_SetGitInfo(
            Build_Id: Build_Id,
            GitRepository_Name: GitRepository_Name,
            GitBranch_Name: GitBranch_Name,
            GitCommit_Hash: GitCommit_Hash
          )
        );
      }

      /// <inheritdoc cref="Builds_SetGitInfo"/>
      public System.Threading.Tasks.Task Builds_SetGitInfoAsync(
        System.Int32? Build_Id,
        System.String GitRepository_Name,
        System.String GitBranch_Name,
        System.Byte[] GitCommit_Hash)
      {
        // Async twin of Builds_SetGitInfo, with the same four required arguments.
        return this.ExecuteNonQueryAsync(
          procedureName: "Builds_SetGitInfo",
          parameters: ArgFactory.Builds_SetGitInfo(
            Build_Id: Build_Id,
            GitRepository_Name: GitRepository_Name,
            GitBranch_Name: GitBranch_Name,
            GitCommit_Hash: GitCommit_Hash
          )
        );
      }

      /// <summary>
      /// Returns no result set.
      /// </summary>
      public void Builds_UpdateBuild(
        System.Int32? Build_Id,
        System.String Build_Number,
        System.Int32? Release_Id,
        System.String Pipeline_Name)
      {
        // Passes number, release and pipeline name together for one build id. None has a default,
        // so every call must supply all four.
        this.ExecuteNonQuery(
          procedureName: "Builds_UpdateBuild",
          parameters: ArgFactory.Builds_UpdateBuild(
            Build_Id: Build_Id,
            Build_Number: Build_Number,
            Release_Id: Release_Id,
            Pipeline_Name: Pipeline_Name
          )
        );
      }

      /// <inheritdoc cref="Builds_UpdateBuild"/>
      public System.Threading.Tasks.Task Builds_UpdateBuildAsync(
        System.Int32? Build_Id,
        System.String Build_Number,
        System.Int32? Release_Id,
        System.String Pipeline_Name)
      {
        // Async twin of Builds_UpdateBuild.
        return this.ExecuteNonQueryAsync(
          procedureName: "Builds_UpdateBuild",
          parameters: ArgFactory.Builds_UpdateBuild(
            Build_Id: Build_Id,
            Build_Number: Build_Number,
            Release_Id: Release_Id,
            Pipeline_Name: Pipeline_Name
          )
        );
      }

      /// <summary>
      /// Returns BuildTestResults_AllGroups rows.
      /// </summary>
      public System.Collections.Generic.IEnumerable<Tables.BuildTestResults_AllGroups> BuildTestResults_GetAllGroups()
      {
        // Takes no arguments but still calls ArgFactory with none, keeping the same call shape as
        // every other wrapper.
        return this.EnumerateTable<Tables.BuildTestResults_AllGroups>(
          procedureName: "BuildTestResults_GetAllGroups",
          parameters: ArgFactory.BuildTestResults_GetAllGroups()
        );
      }

      /// <inheritdoc cref="BuildTestResults_GetAllGroups"/>
      public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.BuildTestResults_AllGroups>> BuildTestResults_GetAllGroupsAsync()
      {
        // Async twin of BuildTestResults_GetAllGroups, returning an IList.
        return this.ExecuteTableAsync<Tables.BuildTestResults_AllGroups>(
          procedureName: "BuildTestResults_GetAllGroups",
          parameters: ArgFactory.BuildTestResults_GetAllGroups()
        );
      }

      /// <summary>
      /// Returns BuildTestResults_TestGroupResults rows.
      /// </summary>
      public System.Collections.Generic.IEnumerable<Tables.BuildTestResults_TestGroupResults> BuildTestResults_GetTestGroupResultsForApplication(
        System.Int32? Application_Id,
        System.String? Release_Number = null,
        System.String? Build_Number = null,
        System.String? Group_Name = null,
        System.Int32? Row_Count = null)
      {
        // Only Application_Id is required. Release, build, group and Row_Count narrow or limit the
        // result and are forwarded as null when left out.
        return this.EnumerateTable<Tables.BuildTestResults_TestGroupResults>(
          procedureName: "BuildTestResults_GetTestGroupResultsForApplication",
          parameters: ArgFactory.BuildTestResults_GetTestGroupResultsForApplication(
            Application_Id: Application_Id,
            Release_Number: Release_Number,
            Build_Number: Build_Number,
            Group_Name: Group_Name,
            Row_Count: Row_Count
          )
        );
      }

      /// <inheritdoc cref="BuildTestResults_GetTestGroupResultsForApplication"/>
      public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.BuildTestResults_TestGroupResults>> BuildTestResults_GetTestGroupResultsForApplicationAsync(
        System.Int32? Application_Id,
        System.String? Release_Number = null,
        System.String? Build_Number = null,
        System.String? Group_Name = null,
        System.Int32? Row_Count = null)
      {
        // Async twin of BuildTestResults_GetTestGroupResultsForApplication. Its five named
        // arguments must match the synchronous form.
        return this.ExecuteTableAsync<Tables.BuildTestResults_TestGroupResults>(
          procedureName: "BuildTestResults_GetTestGroupResultsForApplication",
          parameters: ArgFactory.BuildTestResults_GetTestGroupResultsForApplication(
            Application_Id: Application_Id,
            Release_Number: Release_Number,
            Build_Number: Build_Number,
            Group_Name: Group_Name,
            Row_Count: Row_Count
          )
        );
      }

      /// <summary>
      /// Returns BuildTestResults_Extended rows.
      /// </summary>
      public System.Collections.Generic.IEnumerable<Tables.BuildTestResults_Extended> BuildTestResults_GetTestHistory(
        System.String Test_Name,
        System.String Group_Name,
        System.Int32? Application_Id,
        System.String TestStatus_Code,
        System.Int32? Row_Count)
      {
        // All five parameters are required, though the Int32 ones may be null. Test and group
        // names are non-nullable strings, whereas the group filter in the previous query is
        // optional.
        return this.EnumerateTable<Tables.BuildTestResults_Extended>(
          procedureName: "BuildTestResults_GetTestHistory",
          parameters: ArgFactory.BuildTestResults_GetTestHistory(
            Test_Name: Test_Name,
            Group_Name: Group_Name,
            Application_Id: Application_Id,
            TestStatus_Code: TestStatus_Code,
            Row_Count: Row_Count
          )
        );
      }

      /// <inheritdoc cref="BuildTestResults_GetTestHistory"/>
      public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.BuildTestResults_Extended>> BuildTestResults_GetTestHistoryAsync(
        System.String Test_Name,
        System.String Group_Name,
        System.Int32? Application_Id,
        System.String TestStatus_Code,
        System.Int32? Row_Count)
      {
        // Async twin of BuildTestResults_GetTestHistory, returning an IList of extended test
        // result rows.
        return this.ExecuteTableAsync<Tables.BuildTestResults_Extended>(
          procedureName: "BuildTestResults_GetTestHistory",
          parameters: ArgFactory.BuildTestResults_GetTestHistory(
            Test_Name: Test_Name,
            Group_Name: Group_Name,
            Application_Id: Application_Id,
            TestStatus_Code: TestStatus_Code,
            Row_Count: Row_Count
          )
        );
      }
    }
  }
}
