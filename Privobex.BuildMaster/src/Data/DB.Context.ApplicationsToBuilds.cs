/*
 * Exposes database stored procedures for applications, artifacts, builds, build notes, promotions
 * and executions as typed methods on the shared Context class. Each wrapper passes its own
 * parameters, in declaration order, to a matching ArgFactory method. It then hands the procedure
 * name and those arguments to an inherited helper chosen by result shape: no result, one scalar,
 * one row, or a table. Most procedures get a blocking method and an Async twin that name the same
 * procedure and build identical arguments, so the two must be changed together. These wrappers
 * keep no state of their own. Builds_GetBuildOverview alone opens a reader directly, walks twelve
 * result sets in a fixed sequence and then copies output values back into its argument object.
 */
using System;
using Privobex.Data;

namespace Privobex.BuildMaster.Data;

public static partial class DB
{
    public sealed partial class Context : BuildMasterDatabaseContext
    {
        /// <summary>
        /// Only an Async form exists for this procedure. Every parameter except Application_Name
        /// defaults to null, since default on a Nullable&lt;T&gt; is null, so a caller may pass
        /// just a name and leave the rest to the procedure. The result is a nullable int.
        /// </summary>
        public System.Threading.Tasks.Task<System.Nullable<int>> Applications_CreateApplicationAsync(string Application_Name, string ReleaseNumber_Scheme_Name = null, string BuildNumber_Scheme_Name = null, System.Nullable<int> ApplicationGroup_Id = default, string CreatedBy_User_Name = null, System.Nullable<System.DateTime> CreatedOn_Date = default, string ModifiedBy_User_Name = null, System.Nullable<System.DateTime> ModifiedOn_Date = default, string Application_Description = null, string ApplicationConfiguration_Xml = null, string Raft_Name = null, System.Nullable<int> Application_Id = default)
        {
            // The trailing 11 is the zero-based position of Application_Id among the twelve
            // arguments handed to ArgFactory (Application_Name is 0, Raft_Name is 10). Every
            // scalar call in this file follows the same match, so inserting or reordering a
            // parameter ahead of Application_Id would break it unless the number moves too.
            return base.ExecuteScalarAsync<System.Nullable<int>>("Applications_CreateApplication", ArgFactory.Applications_CreateApplication(Application_Name, ReleaseNumber_Scheme_Name, BuildNumber_Scheme_Name, ApplicationGroup_Id, CreatedBy_User_Name, CreatedOn_Date, ModifiedBy_User_Name, ModifiedOn_Date, Application_Description, ApplicationConfiguration_Xml, Raft_Name, Application_Id), 11);
        }

        /// <summary>
        /// This is the blocking form, and it returns nothing to the caller. The wrapper does no
        /// check on Application_Id, so a null id goes straight to ArgFactory.
        /// </summary>
        public void Applications_DeactivateApplication(System.Nullable<int> Application_Id)
        {
            base.ExecuteNonQuery("Applications_DeactivateApplication", ArgFactory.Applications_DeactivateApplication(Application_Id));
        }

        /// <summary>
        /// Async twin of Applications_DeactivateApplication with the same procedure name and
        /// arguments. It returns the helper's Task without awaiting it, so this method adds no
        /// async state machine of its own.
        /// </summary>
        public System.Threading.Tasks.Task Applications_DeactivateApplicationAsync(System.Nullable<int> Application_Id)
        {
            return base.ExecuteNonQueryAsync("Applications_DeactivateApplication", ArgFactory.Applications_DeactivateApplication(Application_Id));
        }

        /// <summary>
        /// The id, name, description and group id have no defaults and must be supplied, even if as
        /// null. Only the two scheme names, the configuration XML and Raft_Name default to null.
        /// </summary>
        public void Applications_EditApplication(System.Nullable<int> Application_Id, string Application_Name, string Application_Description, System.Nullable<int> ApplicationGroup_Id, string ReleaseNumber_Scheme_Name = null, string BuildNumber_Scheme_Name = null, string ApplicationConfiguration_Xml = null, string Raft_Name = null)
        {
            base.ExecuteNonQuery("Applications_EditApplication", ArgFactory.Applications_EditApplication(Application_Id, Application_Name, Application_Description, ApplicationGroup_Id, ReleaseNumber_Scheme_Name, BuildNumber_Scheme_Name, ApplicationConfiguration_Xml, Raft_Name));
        }

        public System.Threading.Tasks.Task Applications_EditApplicationAsync(System.Nullable<int> Application_Id, string Application_Name, string Application_Description, System.Nullable<int> ApplicationGroup_Id, string ReleaseNumber_Scheme_Name = null, string BuildNumber_Scheme_Name = null, string ApplicationConfiguration_Xml = null, string Raft_Name = null)
        {
            // The argument list must stay identical to the blocking form above, because both call
            // the same procedure through the same ArgFactory method.
            return base.ExecuteNonQueryAsync("Applications_EditApplication", ArgFactory.Applications_EditApplication(Application_Id, Application_Name, Application_Description, ApplicationGroup_Id, ReleaseNumber_Scheme_Name, BuildNumber_Scheme_Name, ApplicationConfiguration_Xml, Raft_Name));
        }

        /// <summary>
        /// Both lookup keys are optional, so a caller may pass an id, a name or both. The wrapper
        /// forwards both values unchanged and leaves it to the procedure to choose between them.
        /// </summary>
        public Tables.Applications_Extended Applications_GetApplication(System.Nullable<int> Application_Id = default, string Application_Name = null)
        {
            // ExecuteRow maps the procedure's single-row result onto Applications_Extended.
            return base.ExecuteRow<Tables.Applications_Extended>("Applications_GetApplication", ArgFactory.Applications_GetApplication(Application_Id, Application_Name));
        }

        public System.Threading.Tasks.Task<Tables.Applications_Extended> Applications_GetApplicationAsync(System.Nullable<int> Application_Id = default, string Application_Name = null)
        {
            return base.ExecuteRowAsync<Tables.Applications_Extended>("Applications_GetApplication", ArgFactory.Applications_GetApplication(Application_Id, Application_Name));
        }

        /// <summary>
        /// Application_Count has no default and must be passed, even as null.
        /// IncludeInactive_Indicator is a nullable YNIndicator that defaults to null.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Tables.Applications_Extended> Applications_GetApplications(System.Nullable<int> Application_Count, System.Nullable<YNIndicator> IncludeInactive_Indicator = default)
        {
            // The blocking list form returns the IEnumerable from EnumerateTable. The Async twin
            // instead returns an IList from ExecuteTableAsync, so callers switching between the
            // two get different collection types.
            return base.EnumerateTable<Tables.Applications_Extended>("Applications_GetApplications", ArgFactory.Applications_GetApplications(Application_Count, IncludeInactive_Indicator));
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Applications_Extended>> Applications_GetApplicationsAsync(System.Nullable<int> Application_Count, System.Nullable<YNIndicator> IncludeInactive_Indicator = default)
        {
            // The procedure name and arguments match the blocking form exactly; only the base
            // helper and the returned collection type differ.
            return base.ExecuteTableAsync<Tables.Applications_Extended>("Applications_GetApplications", ArgFactory.Applications_GetApplications(Application_Count, IncludeInactive_Indicator));
        }

        /// <summary>
        /// Both filters default to null, so a call with no arguments forwards two nulls to
        /// ArgFactory.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Tables.Applications_LatestEnvironmentExecutions> Applications_GetLatestEnvironmentExecutions(System.Nullable<int> Application_Id = default, System.Nullable<int> ApplicationGroup_Id = default)
        {
            return base.EnumerateTable<Tables.Applications_LatestEnvironmentExecutions>("Applications_GetLatestEnvironmentExecutions", ArgFactory.Applications_GetLatestEnvironmentExecutions(Application_Id, ApplicationGroup_Id));
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Applications_LatestEnvironmentExecutions>> Applications_GetLatestEnvironmentExecutionsAsync(System.Nullable<int> Application_Id = default, System.Nullable<int> ApplicationGroup_Id = default)
        {
            return base.ExecuteTableAsync<Tables.Applications_LatestEnvironmentExecutions>("Applications_GetLatestEnvironmentExecutions", ArgFactory.Applications_GetLatestEnvironmentExecutions(Application_Id, ApplicationGroup_Id));
        }

        /// <summary>
        /// This method is grouped with the application procedures but yields Builds_Extended rows.
        /// Builds_GetBuild and Builds_GetBuildById return the same type, so changes to that type
        /// reach all three.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Tables.Builds_Extended> Applications_GetLatestPipelineBuilds(System.Nullable<int> ApplicationGroup_Id = default)
        {
            return base.EnumerateTable<Tables.Builds_Extended>("Applications_GetLatestPipelineBuilds", ArgFactory.Applications_GetLatestPipelineBuilds(ApplicationGroup_Id));
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Builds_Extended>> Applications_GetLatestPipelineBuildsAsync(System.Nullable<int> ApplicationGroup_Id = default)
        {
            return base.ExecuteTableAsync<Tables.Builds_Extended>("Applications_GetLatestPipelineBuilds", ArgFactory.Applications_GetLatestPipelineBuilds(ApplicationGroup_Id));
        }

        /// <summary>
        /// This has the same single-id shape as deactivate and reactivate but calls a different
        /// procedure. Application_Id has no default, and the wrapper passes it on without checking
        /// it.
        /// </summary>
        public void Applications_PurgeApplicationData(System.Nullable<int> Application_Id)
        {
            base.ExecuteNonQuery("Applications_PurgeApplicationData", ArgFactory.Applications_PurgeApplicationData(Application_Id));
        }

        public System.Threading.Tasks.Task Applications_PurgeApplicationDataAsync(System.Nullable<int> Application_Id)
        {
            return base.ExecuteNonQueryAsync("Applications_PurgeApplicationData", ArgFactory.Applications_PurgeApplicationData(Application_Id));
        }

        /// <summary>
        /// Pairs with Applications_DeactivateApplication: same argument shape, different procedure
        /// name.
        /// </summary>
        public void Applications_ReactivateApplication(System.Nullable<int> Application_Id)
        {
            base.ExecuteNonQuery("Applications_ReactivateApplication", ArgFactory.Applications_ReactivateApplication(Application_Id));
        }

        public System.Threading.Tasks.Task Applications_ReactivateApplicationAsync(System.Nullable<int> Application_Id)
        {
            return base.ExecuteNonQueryAsync("Applications_ReactivateApplication", ArgFactory.Applications_ReactivateApplication(Application_Id));
        }

        /// <summary>
        /// Here Artifact_Name sits between Build_Id and Execution_Id, and Artifact_Path comes last.
        /// Artifacts_ImportArtifact puts Execution_Id last, so positional calls to the two are not
        /// interchangeable.
        /// </summary>
        public void Artifacts_CreateOrReplaceArtifact(System.Nullable<int> Build_Id, string Artifact_Name, System.Nullable<int> Execution_Id, string Artifact_Path)
        {
            // All four arguments are required and are forwarded in declaration order.
            base.ExecuteNonQuery("Artifacts_CreateOrReplaceArtifact", ArgFactory.Artifacts_CreateOrReplaceArtifact(Build_Id, Artifact_Name, Execution_Id, Artifact_Path));
        }

        public System.Threading.Tasks.Task Artifacts_CreateOrReplaceArtifactAsync(System.Nullable<int> Build_Id, string Artifact_Name, System.Nullable<int> Execution_Id, string Artifact_Path)
        {
            return base.ExecuteNonQueryAsync("Artifacts_CreateOrReplaceArtifact", ArgFactory.Artifacts_CreateOrReplaceArtifact(Build_Id, Artifact_Name, Execution_Id, Artifact_Path));
        }

        /// <summary>
        /// Identifies an artifact by application id, release number, build number and artifact
        /// name, with no defaults. Artifacts_GetArtifactByBuildId reaches the same row type from a
        /// build id and name instead.
        /// </summary>
        public Tables.BuildArtifacts_Extended Artifacts_GetArtifact(System.Nullable<int> Application_Id, string Release_Number, string Build_Number, string Artifact_Name)
        {
            return base.ExecuteRow<Tables.BuildArtifacts_Extended>("Artifacts_GetArtifact", ArgFactory.Artifacts_GetArtifact(Application_Id, Release_Number, Build_Number, Artifact_Name));
        }

        public System.Threading.Tasks.Task<Tables.BuildArtifacts_Extended> Artifacts_GetArtifactAsync(System.Nullable<int> Application_Id, string Release_Number, string Build_Number, string Artifact_Name)
        {
            return base.ExecuteRowAsync<Tables.BuildArtifacts_Extended>("Artifacts_GetArtifact", ArgFactory.Artifacts_GetArtifact(Application_Id, Release_Number, Build_Number, Artifact_Name));
        }

        public Tables.BuildArtifacts_Extended Artifacts_GetArtifactByBuildId(System.Nullable<int> Build_Id, string Artifact_Name)
        {
            // Only two keys are forwarded here, the build id and the artifact name.
            return base.ExecuteRow<Tables.BuildArtifacts_Extended>("Artifacts_GetArtifactByBuildId", ArgFactory.Artifacts_GetArtifactByBuildId(Build_Id, Artifact_Name));
        }

        public System.Threading.Tasks.Task<Tables.BuildArtifacts_Extended> Artifacts_GetArtifactByBuildIdAsync(System.Nullable<int> Build_Id, string Artifact_Name)
        {
            return base.ExecuteRowAsync<Tables.BuildArtifacts_Extended>("Artifacts_GetArtifactByBuildId", ArgFactory.Artifacts_GetArtifactByBuildId(Build_Id, Artifact_Name));
        }

        /// <summary>
        /// All four filters default to null, so a call with no arguments forwards four nulls.
        /// Artifact_Count travels in last position alongside the filters.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Tables.BuildArtifacts_Extended> Artifacts_GetArtifacts(System.Nullable<int> Application_Id = default, string Release_Number = null, string Build_Number = null, System.Nullable<int> Artifact_Count = default)
        {
            return base.EnumerateTable<Tables.BuildArtifacts_Extended>("Artifacts_GetArtifacts", ArgFactory.Artifacts_GetArtifacts(Application_Id, Release_Number, Build_Number, Artifact_Count));
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.BuildArtifacts_Extended>> Artifacts_GetArtifactsAsync(System.Nullable<int> Application_Id = default, string Release_Number = null, string Build_Number = null, System.Nullable<int> Artifact_Count = default)
        {
            return base.ExecuteTableAsync<Tables.BuildArtifacts_Extended>("Artifacts_GetArtifacts", ArgFactory.Artifacts_GetArtifacts(Application_Id, Release_Number, Build_Number, Artifact_Count));
        }

        /// <summary>
        /// Unlike Artifacts_GetArtifacts, the single Build_Id filter here has no default and must
        /// be supplied.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Tables.BuildArtifacts_Extended> Artifacts_GetArtifactsForBuild(System.Nullable<int> Build_Id)
        {
            return base.EnumerateTable<Tables.BuildArtifacts_Extended>("Artifacts_GetArtifactsForBuild", ArgFactory.Artifacts_GetArtifactsForBuild(Build_Id));
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.BuildArtifacts_Extended>> Artifacts_GetArtifactsForBuildAsync(System.Nullable<int> Build_Id)
        {
            return base.ExecuteTableAsync<Tables.BuildArtifacts_Extended>("Artifacts_GetArtifactsForBuild", ArgFactory.Artifacts_GetArtifactsForBuild(Build_Id));
        }

        /// <summary>
        /// Takes an explicit Created_Date in addition to the fields that
        /// Artifacts_CreateOrReplaceArtifact takes. Here Execution_Id comes last, after
        /// Artifact_Path.
        /// </summary>
        public void Artifacts_ImportArtifact(System.Nullable<int> Build_Id, string Artifact_Name, System.Nullable<System.DateTime> Created_Date, string Artifact_Path, System.Nullable<int> Execution_Id)
        {
            base.ExecuteNonQuery("Artifacts_ImportArtifact", ArgFactory.Artifacts_ImportArtifact(Build_Id, Artifact_Name, Created_Date, Artifact_Path, Execution_Id));
        }

        public System.Threading.Tasks.Task Artifacts_ImportArtifactAsync(System.Nullable<int> Build_Id, string Artifact_Name, System.Nullable<System.DateTime> Created_Date, string Artifact_Path, System.Nullable<int> Execution_Id)
        {
            // Argument order must stay identical to the blocking form, with Created_Date third and
            // Execution_Id fifth.
            return base.ExecuteNonQueryAsync("Artifacts_ImportArtifact", ArgFactory.Artifacts_ImportArtifact(Build_Id, Artifact_Name, Created_Date, Artifact_Path, Execution_Id));
        }

        /// <summary>
        /// Alerts_Xml defaults to null. The 0 passed to the scalar helper is its position, the only
        /// argument, which fits the positional rule noted on Applications_CreateApplicationAsync.
        /// </summary>
        public string BuildMaster_GetAlerts(string Alerts_Xml = null)
        {
            return base.ExecuteScalar<string>("BuildMaster_GetAlerts", ArgFactory.BuildMaster_GetAlerts(Alerts_Xml), 0);
        }

        public System.Threading.Tasks.Task<string> BuildMaster_GetAlertsAsync(string Alerts_Xml = null)
        {
            return base.ExecuteScalarAsync<string>("BuildMaster_GetAlerts", ArgFactory.BuildMaster_GetAlerts(Alerts_Xml), 0);
        }

        /// <summary>
        /// Current_Date is required, though it may be null. The 0 in the scalar call points at it
        /// as the sole argument, and the result is a nullable DateTime.
        /// </summary>
        public System.Nullable<System.DateTime> BuildMaster_GetCurrentDateTime(System.Nullable<System.DateTime> Current_Date)
        {
            return base.ExecuteScalar<System.Nullable<System.DateTime>>("BuildMaster_GetCurrentDateTime", ArgFactory.BuildMaster_GetCurrentDateTime(Current_Date), 0);
        }

        public System.Threading.Tasks.Task<System.Nullable<System.DateTime>> BuildMaster_GetCurrentDateTimeAsync(System.Nullable<System.DateTime> Current_Date)
        {
            return base.ExecuteScalarAsync<System.Nullable<System.DateTime>>("BuildMaster_GetCurrentDateTime", ArgFactory.BuildMaster_GetCurrentDateTime(Current_Date), 0);
        }

        /// <summary>
        /// Looks up one row by the pair of execution id and output sequence, and both parameters
        /// are required.
        /// </summary>
        public Tables.BuildOutputs BuildOutputs_GetOutput(System.Nullable<int> Execution_Id, System.Nullable<int> Output_Sequence)
        {
            return base.ExecuteRow<Tables.BuildOutputs>("BuildOutputs_GetOutput", ArgFactory.BuildOutputs_GetOutput(Execution_Id, Output_Sequence));
        }

        public System.Threading.Tasks.Task<Tables.BuildOutputs> BuildOutputs_GetOutputAsync(System.Nullable<int> Execution_Id, System.Nullable<int> Output_Sequence)
        {
            return base.ExecuteRowAsync<Tables.BuildOutputs>("BuildOutputs_GetOutput", ArgFactory.BuildOutputs_GetOutput(Execution_Id, Output_Sequence));
        }

        /// <summary>
        /// The status name and override reason are plain strings with no defaults, and this wrapper
        /// forwards them unchecked.
        /// </summary>
        public void Builds_CompletePromotion(System.Nullable<int> Promotion_Id, string PromotionStatus_Name, string StatusOverriddenReason_Text)
        {
            base.ExecuteNonQuery("Builds_CompletePromotion", ArgFactory.Builds_CompletePromotion(Promotion_Id, PromotionStatus_Name, StatusOverriddenReason_Text));
        }

        public System.Threading.Tasks.Task Builds_CompletePromotionAsync(System.Nullable<int> Promotion_Id, string PromotionStatus_Name, string StatusOverriddenReason_Text)
        {
            return base.ExecuteNonQueryAsync("Builds_CompletePromotion", ArgFactory.Builds_CompletePromotion(Promotion_Id, PromotionStatus_Name, StatusOverriddenReason_Text));
        }

        /// <summary>
        /// The generic parameter lets a caller pass any sequence of an IDeploymentVariableEntry
        /// implementation as Variables_Table, with the constraint enforced at compile time.
        /// Build_Id has no default even though its position is the one the scalar call reads.
        /// </summary>
        public System.Nullable<int> Builds_CreateBuild<TDeploymentVariableEntry>(System.Nullable<int> Application_Id, System.Nullable<int> Release_Id, string Build_Number, System.Collections.Generic.IEnumerable<TDeploymentVariableEntry> Variables_Table, string Pipeline_Name, string BuildConfiguration_Xml, System.Nullable<int> Build_Id)
          where TDeploymentVariableEntry : TableTypes.IDeploymentVariableEntry
        {
            // The 6 matches Build_Id's zero-based place: Application_Id 0, Release_Id 1,
            // Build_Number 2, Variables_Table 3, Pipeline_Name 4, BuildConfiguration_Xml 5.
            return base.ExecuteScalar<System.Nullable<int>>("Builds_CreateBuild", ArgFactory.Builds_CreateBuild(Application_Id, Release_Id, Build_Number, Variables_Table, Pipeline_Name, BuildConfiguration_Xml, Build_Id), 6);
        }

        /// <summary>
        /// The Async twin repeats the generic constraint. The argument order and the index 6 must
        /// stay in step with the blocking form.
        /// </summary>
        public System.Threading.Tasks.Task<System.Nullable<int>> Builds_CreateBuildAsync<TDeploymentVariableEntry>(System.Nullable<int> Application_Id, System.Nullable<int> Release_Id, string Build_Number, System.Collections.Generic.IEnumerable<TDeploymentVariableEntry> Variables_Table, string Pipeline_Name, string BuildConfiguration_Xml, System.Nullable<int> Build_Id)
          where TDeploymentVariableEntry : TableTypes.IDeploymentVariableEntry
        {
            return base.ExecuteScalarAsync<System.Nullable<int>>("Builds_CreateBuild", ArgFactory.Builds_CreateBuild(Application_Id, Release_Id, Build_Number, Variables_Table, Pipeline_Name, BuildConfiguration_Xml, Build_Id), 6);
        }

        /// <summary>
        /// BuildNote_Sequence defaults to null and sits at position 2, the index given to the
        /// scalar helper. What a null sequence means is decided by the procedure, not here.
        /// </summary>
        public System.Nullable<int> Builds_CreateOrUpdateBuildNote(System.Nullable<int> Build_Id, string Notes_Text, System.Nullable<int> BuildNote_Sequence = default)
        {
            return base.ExecuteScalar<System.Nullable<int>>("Builds_CreateOrUpdateBuildNote", ArgFactory.Builds_CreateOrUpdateBuildNote(Build_Id, Notes_Text, BuildNote_Sequence), 2);
        }

        public System.Threading.Tasks.Task<System.Nullable<int>> Builds_CreateOrUpdateBuildNoteAsync(System.Nullable<int> Build_Id, string Notes_Text, System.Nullable<int> BuildNote_Sequence = default)
        {
            return base.ExecuteScalarAsync<System.Nullable<int>>("Builds_CreateOrUpdateBuildNote", ArgFactory.Builds_CreateOrUpdateBuildNote(Build_Id, Notes_Text, BuildNote_Sequence), 2);
        }

        /// <summary>
        /// Deleting needs both the build id and the note sequence, the same key pair
        /// Builds_GetBuildNote uses to read one note.
        /// </summary>
        public void Builds_DeleteBuildNote(System.Nullable<int> Build_Id, System.Nullable<int> BuildNote_Sequence)
        {
            base.ExecuteNonQuery("Builds_DeleteBuildNote", ArgFactory.Builds_DeleteBuildNote(Build_Id, BuildNote_Sequence));
        }

        public System.Threading.Tasks.Task Builds_DeleteBuildNoteAsync(System.Nullable<int> Build_Id, System.Nullable<int> BuildNote_Sequence)
        {
            return base.ExecuteNonQueryAsync("Builds_DeleteBuildNote", ArgFactory.Builds_DeleteBuildNote(Build_Id, BuildNote_Sequence));
        }

        /// <summary>
        /// The only argument is the build id, and it has no default.
        /// </summary>
        public void Builds_DeployBuild(System.Nullable<int> Build_Id)
        {
            base.ExecuteNonQuery("Builds_DeployBuild", ArgFactory.Builds_DeployBuild(Build_Id));
        }

        public System.Threading.Tasks.Task Builds_DeployBuildAsync(System.Nullable<int> Build_Id)
        {
            return base.ExecuteNonQueryAsync("Builds_DeployBuild", ArgFactory.Builds_DeployBuild(Build_Id));
        }

        /// <summary>
        /// Export runs per application and yields BuildPromotions_Extended rows. That row type is
        /// also the ninth result set read in Builds_GetBuildOverview.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Tables.BuildPromotions_Extended> Builds_ExportPromotions(System.Nullable<int> Application_Id)
        {
            return base.EnumerateTable<Tables.BuildPromotions_Extended>("Builds_ExportPromotions", ArgFactory.Builds_ExportPromotions(Application_Id));
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.BuildPromotions_Extended>> Builds_ExportPromotionsAsync(System.Nullable<int> Application_Id)
        {
            return base.ExecuteTableAsync<Tables.BuildPromotions_Extended>("Builds_ExportPromotions", ArgFactory.Builds_ExportPromotions(Application_Id));
        }

        /// <summary>
        /// Identifies a build by application id plus release and build number strings.
        /// Builds_GetBuildById reaches the same Builds_Extended type from the numeric id.
        /// </summary>
        public Tables.Builds_Extended Builds_GetBuild(System.Nullable<int> Application_Id, string Release_Number, string Build_Number)
        {
            return base.ExecuteRow<Tables.Builds_Extended>("Builds_GetBuild", ArgFactory.Builds_GetBuild(Application_Id, Release_Number, Build_Number));
        }

        public System.Threading.Tasks.Task<Tables.Builds_Extended> Builds_GetBuildAsync(System.Nullable<int> Application_Id, string Release_Number, string Build_Number)
        {
            return base.ExecuteRowAsync<Tables.Builds_Extended>("Builds_GetBuild", ArgFactory.Builds_GetBuild(Application_Id, Release_Number, Build_Number));
        }

        /// <summary>
        /// Single-key lookup with the same row type as Builds_GetBuild.
        /// </summary>
        public Tables.Builds_Extended Builds_GetBuildById(System.Nullable<int> Build_Id)
        {
            return base.ExecuteRow<Tables.Builds_Extended>("Builds_GetBuildById", ArgFactory.Builds_GetBuildById(Build_Id));
        }

        public System.Threading.Tasks.Task<Tables.Builds_Extended> Builds_GetBuildByIdAsync(System.Nullable<int> Build_Id)
        {
            return base.ExecuteRowAsync<Tables.Builds_Extended>("Builds_GetBuildById", ArgFactory.Builds_GetBuildById(Build_Id));
        }

        /// <summary>
        /// Keyed by execution id alone, and it returns the completion-execution row type rather
        /// than BuildExecutions_Extended.
        /// </summary>
        public Tables.BuildCompletionExecutions_Extended Builds_GetBuildCompletionExecution(System.Nullable<int> Execution_Id)
        {
            return base.ExecuteRow<Tables.BuildCompletionExecutions_Extended>("Builds_GetBuildCompletionExecution", ArgFactory.Builds_GetBuildCompletionExecution(Execution_Id));
        }

        public System.Threading.Tasks.Task<Tables.BuildCompletionExecutions_Extended> Builds_GetBuildCompletionExecutionAsync(System.Nullable<int> Execution_Id)
        {
            return base.ExecuteRowAsync<Tables.BuildCompletionExecutions_Extended>("Builds_GetBuildCompletionExecution", ArgFactory.Builds_GetBuildCompletionExecution(Execution_Id));
        }

        /// <summary>
        /// Application id, release number, build number and Build_Id are all required and forwarded
        /// together. Only Execution_Count and ExecutionStatus_Code default to null.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Tables.BuildCompletionExecutions_Extended> Builds_GetBuildCompletionExecutions(System.Nullable<int> Application_Id, string Release_Number, string Build_Number, System.Nullable<int> Build_Id, System.Nullable<int> Execution_Count = default, string ExecutionStatus_Code = null)
        {
            return base.EnumerateTable<Tables.BuildCompletionExecutions_Extended>("Builds_GetBuildCompletionExecutions", ArgFactory.Builds_GetBuildCompletionExecutions(Application_Id, Release_Number, Build_Number, Build_Id, Execution_Count, ExecutionStatus_Code));
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.BuildCompletionExecutions_Extended>> Builds_GetBuildCompletionExecutionsAsync(System.Nullable<int> Application_Id, string Release_Number, string Build_Number, System.Nullable<int> Build_Id, System.Nullable<int> Execution_Count = default, string ExecutionStatus_Code = null)
        {
            return base.ExecuteTableAsync<Tables.BuildCompletionExecutions_Extended>("Builds_GetBuildCompletionExecutions", ArgFactory.Builds_GetBuildCompletionExecutions(Application_Id, Release_Number, Build_Number, Build_Id, Execution_Count, ExecutionStatus_Code));
        }

        public Tables.BuildExecutions_Extended Builds_GetBuildExecution(System.Nullable<int> Execution_Id)
        {
            return base.ExecuteRow<Tables.BuildExecutions_Extended>("Builds_GetBuildExecution", ArgFactory.Builds_GetBuildExecution(Execution_Id));
        }

        public System.Threading.Tasks.Task<Tables.BuildExecutions_Extended> Builds_GetBuildExecutionAsync(System.Nullable<int> Execution_Id)
        {
            return base.ExecuteRowAsync<Tables.BuildExecutions_Extended>("Builds_GetBuildExecution", ArgFactory.Builds_GetBuildExecution(Execution_Id));
        }

        /// <summary>
        /// Takes the same parameter list as Builds_GetBuildCompletionExecutions but calls a
        /// different procedure and yields BuildExecutions_Extended rows. That type is also the
        /// eighth result set in Builds_GetBuildOverview.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Tables.BuildExecutions_Extended> Builds_GetBuildExecutions(System.Nullable<int> Application_Id, string Release_Number, string Build_Number, System.Nullable<int> Build_Id, System.Nullable<int> Execution_Count = default, string ExecutionStatus_Code = null)
        {
            return base.EnumerateTable<Tables.BuildExecutions_Extended>("Builds_GetBuildExecutions", ArgFactory.Builds_GetBuildExecutions(Application_Id, Release_Number, Build_Number, Build_Id, Execution_Count, ExecutionStatus_Code));
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.BuildExecutions_Extended>> Builds_GetBuildExecutionsAsync(System.Nullable<int> Application_Id, string Release_Number, string Build_Number, System.Nullable<int> Build_Id, System.Nullable<int> Execution_Count = default, string ExecutionStatus_Code = null)
        {
            return base.ExecuteTableAsync<Tables.BuildExecutions_Extended>("Builds_GetBuildExecutions", ArgFactory.Builds_GetBuildExecutions(Application_Id, Release_Number, Build_Number, Build_Id, Execution_Count, ExecutionStatus_Code));
        }

        /// <summary>
        /// A note is keyed by build id plus sequence, and neither part has a default.
        /// </summary>
        public Tables.BuildNotes_Extended Builds_GetBuildNote(System.Nullable<int> Build_Id, System.Nullable<int> BuildNote_Sequence)
        {
            return base.ExecuteRow<Tables.BuildNotes_Extended>("Builds_GetBuildNote", ArgFactory.Builds_GetBuildNote(Build_Id, BuildNote_Sequence));
        }

        public System.Threading.Tasks.Task<Tables.BuildNotes_Extended> Builds_GetBuildNoteAsync(System.Nullable<int> Build_Id, System.Nullable<int> BuildNote_Sequence)
        {
            return base.ExecuteRowAsync<Tables.BuildNotes_Extended>("Builds_GetBuildNote", ArgFactory.Builds_GetBuildNote(Build_Id, BuildNote_Sequence));
        }

        /// <summary>
        /// Both filters default to null. The wrapper forwards both values and leaves their
        /// combination to the procedure.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Tables.BuildNotes_Extended> Builds_GetBuildNotes(System.Nullable<int> Release_Id = default, System.Nullable<int> Build_Id = default)
        {
            return base.EnumerateTable<Tables.BuildNotes_Extended>("Builds_GetBuildNotes", ArgFactory.Builds_GetBuildNotes(Release_Id, Build_Id));
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.BuildNotes_Extended>> Builds_GetBuildNotesAsync(System.Nullable<int> Release_Id = default, System.Nullable<int> Build_Id = default)
        {
            return base.ExecuteTableAsync<Tables.BuildNotes_Extended>("Builds_GetBuildNotes", ArgFactory.Builds_GetBuildNotes(Release_Id, Build_Id));
        }

        /// <summary>
        /// This method has only a blocking form. Unlike the other wrappers, it runs the procedure
        /// itself and gathers twelve tables into one Outputs.Builds_GetBuildOverview object.
        /// </summary>
        public Outputs.Builds_GetBuildOverview Builds_GetBuildOverview(System.Nullable<int> Build_Id)
        {
            // args is kept in a local instead of being built inline, because the same instance
            // receives the copied output values after the reads.
            var args = ArgFactory.Builds_GetBuildOverview(Build_Id);
            // Requests DataSetOrOutputParameters so one call can serve both several result sets
            // and output values. The using block disposes the reader when the method returns or
            // when any read throws.
            using (var reader = this.Execute("Builds_GetBuildOverview", args, DatabaseCommandReturnType.DataSetOrOutputParameters))
            {
                // The twelve ReadAndAdvance calls share one reader and run in a fixed sequence,
                // starting with Builds_Extended and ending with Environments_Extended. That
                // sequence pairs each row type with a result set, so reordering these lines
                // changes which set lands in which type.
                var Builds_Extended = ReadAndAdvance<Tables.Builds_Extended>(reader);
                var BuildVariables = ReadAndAdvance<Tables.BuildVariables>(reader);
                var BuildArtifacts_Extended = ReadAndAdvance<Tables.BuildArtifacts_Extended>(reader);
                var Containers_Extended = ReadAndAdvance<Tables.Containers_Extended>(reader);
                var Packages_Extended = ReadAndAdvance<Tables.Packages_Extended>(reader);
                var PipelineStageTargetExecutions_Extended = ReadAndAdvance<Tables.PipelineStageTargetExecutions_Extended>(reader);
                var PipelineStageDeploymentExecutions_Extended = ReadAndAdvance<Tables.PipelineStageDeploymentExecutions_Extended>(reader);
                // BuildExecutions_Extended is read eighth. Builds_GetBuildExecutions returns the
                // same row type on its own.
                var BuildExecutions_Extended = ReadAndAdvance<Tables.BuildExecutions_Extended>(reader);
                var BuildPromotions_Extended = ReadAndAdvance<Tables.BuildPromotions_Extended>(reader);
                var BuildApprovalsReceived_Extended = ReadAndAdvance<Tables.BuildApprovalsReceived_Extended>(reader);
                var BuildPromotionsScheduled_Extended = ReadAndAdvance<Tables.BuildPromotionsScheduled_Extended>(reader);
                // Environments_Extended is the twelfth and last set read before the output values
                // are copied.
                var Environments_Extended = ReadAndAdvance<Tables.Environments_Extended>(reader);
                // Output values are copied into args after all twelve reads and before the reader
                // is disposed. args is not used again in this method.
                reader.CopyOutputValues(args);
                // Each property takes the local of the same name. The order of this initializer
                // does not affect which set lands where; only the reads above do.
                return new Outputs.Builds_GetBuildOverview()
                {
Builds_Extended = Builds_Extended
, BuildVariables = BuildVariables
, BuildArtifacts_Extended = BuildArtifacts_Extended
, Containers_Extended = Containers_Extended
, Packages_Extended = Packages_Extended
, PipelineStageTargetExecutions_Extended = PipelineStageTargetExecutions_Extended
, PipelineStageDeploymentExecutions_Extended = PipelineStageDeploymentExecutions_Extended
, BuildExecutions_Extended = BuildExecutions_Extended
, BuildPromotions_Extended = BuildPromotions_Extended
, BuildApprovalsReceived_Extended = BuildApprovalsReceived_Extended
, BuildPromotionsScheduled_Extended = BuildPromotionsScheduled_Extended
, Environments_Extended = Environments_Extended
                };
            }
        }
    }
}
