-- The procedures the JSON API (/api/json) offers: each function of the schema (one row a name: of a name
-- declared with several argument lists, the first) with the names of its output parameters. Triggers,
-- names beginning with "__", and the procedures the DB class has no static method for (helpers of other
-- procedures or of the data context, and those the program calls only through a context) are internal, and so are
-- those whose method returns a value that none of its arguments carries (the API reads a returned value from the
-- output argument of that name). An output "X_Out" stands for the argument X it returns.

CREATE FUNCTION "__BuildMaster_GetStoredProcInfo"()
RETURNS TABLE ("StoredProc_Name" varchar, "Internal_Indicator" boolean, "ReturnType_Name" varchar,
    "DataTableNames_Csv" varchar, "OutputPropertyNames_Csv" varchar, "Description_Text" text, "Remarks_Text" text)
LANGUAGE sql STABLE AS $$
    SELECT DISTINCT ON (P.proname) P.proname::varchar,
           P.proname LIKE '\_\_%' OR P.prorettype = 'trigger'::regtype OR P.proname IN (
               'Environments_GetAncestorEnvironments', 'Executions_SetVariables', 'RetentionPolicies_BuildsInScope',
               'RetentionPolicies_IsPastRetention', 'Session_GetUserName', 'Session_SetUserName',
               'BuildSchedules_GetBuildSchedules', 'BuildSchedules_SetReleaseFilterWorkflow',
               'IssueSources_UpdateLastPull', 'Users_GetUser', 'VariableValueRenderers_CreateOrUpdateVariableValueRenderer',
               'VariableValueRenderers_DeleteVariableValueRenderer', 'VariableValueRenderers_GetVariableValueRenderer',
               'LicenseKeys_ActivateLicenseKey', 'LicenseKeys_AddLicenseKey', 'LicenseKeys_DeleteLicenseKey',
               'UserConfiguration_GetValue', 'Providers_CreateOrUpdateProvider',
               'Applications_CreateOrUpdateDeployable', 'BuildOutputs_GetOutputsForBuild',
               'BuildTestResults_GetTestGroupResultsForBuild', 'Webhooks_CreateOrUpdateWebhook',
               'Releases_DeleteReleaseDeployables', 'Releases_AddReleaseDeployable',
               'RepositoryMonitors_CreateOrUpdateRepositoryMonitor', 'RepositoryMonitors_DeleteRepositoryMonitor', 'Webhooks_DeleteWebhook',
               'Dashboards_GetApplications', 'ContainerSources_GetContainerSources', 'Servers_SetServerType',
               'Dashboards_GetDashboard', 'Dashboards_GetGadgets', 'Dashboards_GetGadget', 'Dashboards_CreateOrUpdateGadget',
               'Environments_UpdateServerGroupServers',
               'Plans_UpdateSharedActionGroup',
               'ScriptAssets_DeleteScript', 'TextTemplates_DeleteTemplate', 'Plans_AddPlanVersion',
               'Workflows_GetWorkflows', 'Workflows_GetWorkflowStep', 'Workflows_CreateOrUpdateWorkflow', 'Workflows_DeleteWorkflow',
               'Workflows_MakeGlobal', 'Workflows_AssignGlobalWorkflowToApplication', 'Workflows_DeleteApplicationWorkflow',
               'Workflows_CloneWorkflow', 'Workflows_CreateOrUpdateWorkflowStep', 'Workflows_DeleteStep', 'Workflows_MoveWorkflowStep',
               'Workflows_SetBuildStep', 'Workflows_GetPromotionApprovalRequirements', 'Workflows_AddOrRemoveApproval',
               'Workflows_MoveApproval', 'Promotions_GetRequirements', 'Promotions_CreateOrUpdateRequirement',
               'Promotions_DeleteRequirement', 'Executions_GetManualActionsInProgressForUser', 'Executions_CompleteManualAction',
               'PromotionRequirements_GetPromotionRequirements', 'PromotionRequirements_GetPromotionRequirement',
               'PromotionRequirements_DeletePromotionRequirement', 'PromotionRequirements_GetPromotionRequirementStatus',
               'PromotionRequirements_SetPromotionRequirementStatus', 'PromotionRequirements_CreateOrUpdatePromotionRequirement',
               'Promotions_CreateOrUpdateExtensionRequirement',
               'Environments_AddOrRemoveServer', 'Environments_AddOrRemoveServerFromGroup',
               'Notifiers_GetNotifier', 'Notifiers_GetNotifiers', 'Notifiers_CreateOrUpdateNotifier', 'Notifiers_DeleteNotifier',
               'LogMessages_GetMessageByGuid', 'Builds_GetExecutionLog', 'BuildExecutionPlanAction_GetVariableValues',
               'Builds_GetExecutionPlans', 'Builds_GetExecutionPlanActions',
               'ConfigurationFiles_CreateDeployableConfigurationFile', 'ConfigurationFiles_GetDeployableConfigurationFiles',
               'DatabaseChangeScripts_LogExecution', 'ChangeControlPerformances_GetReleaseSummary',
               'Plans_CreatePlanActionGroup', 'Plans_UpdateActionGroup', 'Plans_UpdatePlanActionGroup', 'Plans_DeletePlanActionGroup',
               'Plans_DeleteAction', 'Plans_GetPlansInApplications', 'Plans_ChangeActionGroupEnvironment',
               'Plans_DeleteAction', 'Plans_GetPlansInApplications',
               'Applications_GetWorkflowSteps', 'BuildOutputs_GetOutputs', 'Builds_AddApproval', 'Builds_GetPromotionRequiredApprovalsByUser',
               'ConfigurationFiles_ReactivateConfigurationFile', 'DatabaseChangeScripts_AddDatabaseProvider',
               'DatabaseChangeScripts_GetDatabaseChangeScriptExecutions', 'Plans_GetActionsInProgress', 'Releases_GetSortableReleaseNumber',
               'DatabaseChangeScripts_GetDatabaseChangeScriptExecutions', 'DatabaseChangeScripts_GetDatabaseProviders',
               'Environments_ResequenceEnvironment', 'Plans_GetActionsInProgress', 'Releases_GetSortableReleaseNumber',
               'Variables_CreateOrUpdateVariableDefinition', 'BuildSchedules_CreateOrUpdateURLTriggered', 'Configuration_GetOrAddValue',
               'Pipelines_CreatePipeline', 'Plans_CreatePlan'),
           NULL::varchar,
           NULL::varchar,
           (SELECT string_agg(regexp_replace(A.name, '_Out$', ''), ',')
              FROM unnest(P.proargnames, P.proargmodes) AS A(name, mode)
             WHERE A.mode IN ('o', 'b'))::varchar,
           obj_description(P.oid, 'pg_proc'),
           NULL::text
      FROM pg_proc P
     WHERE P.pronamespace = current_schema()::regnamespace
     ORDER BY P.proname, P.pronargs
$$;
