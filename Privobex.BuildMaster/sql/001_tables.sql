-- Tables of the product's database (PostgreSQL). Names and columns follow the procedures'
-- parameters (012/src/Data ArgFactory) and the row types that read them (Data.Tables).
-- Y/N indicators are booleans; table-valued inputs arrive as JSONB arrays.
-- Strings are varchar without a length (the program limits them; PostgreSQL needs none).

-- Start, log in, error log, cluster nodes
CREATE TABLE "Configuration" (
    "Key_Name" varchar NOT NULL,
    "Value_Text" text,
    -- '' for the dotted keys ("Licensing.Key"); the older settings name a scope ("CoreEx")
    "Scope_Name" varchar NOT NULL DEFAULT '',
    "Description_Text" text,
    PRIMARY KEY ("Scope_Name", "Key_Name")
);

CREATE TABLE "Users" (
    "User_Name" varchar PRIMARY KEY,
    "Display_Name" varchar,
    "Email_Address" varchar,
    "Password_Bytes" bytea,
    "Salt_Bytes" bytea,
    "LegacyPassword_Indicator" boolean NOT NULL DEFAULT FALSE,
    "ChangePasswordOnLogin_Indicator" boolean NOT NULL DEFAULT FALSE
);

CREATE TABLE "Groups" (
    "Group_Name" varchar PRIMARY KEY
);

CREATE TABLE "UserGroups" (
    "User_Name" varchar NOT NULL REFERENCES "Users" ON DELETE CASCADE,
    "Group_Name" varchar NOT NULL REFERENCES "Groups" ON DELETE CASCADE,
    PRIMARY KEY ("User_Name", "Group_Name")
);

CREATE TABLE "NamedUsers" (
    "User_Name" varchar PRIMARY KEY,
    "Added_Date" timestamptz NOT NULL DEFAULT now(),
    "LastAccessed_Date" timestamptz
);

CREATE TABLE "UserDirectories" (
    "UserDirectory_Id" serial PRIMARY KEY,
    "UserDirectory_Name" varchar NOT NULL UNIQUE,
    "UserDirectory_Configuration" xml,
    "Enabled_Indicator" boolean NOT NULL DEFAULT TRUE
);

CREATE TABLE "UserConfiguration" (
    "User_Name" varchar NOT NULL,
    "Key_Name" varchar NOT NULL,
    "Value_Text" text,
    PRIMARY KEY ("User_Name", "Key_Name")
);

CREATE TABLE "Tasks" (
    "Task_Id" integer PRIMARY KEY,
    "Task_Name" varchar NOT NULL UNIQUE,
    "Task_Description" text,
    "Application_Scopeable_Indicator" boolean NOT NULL DEFAULT TRUE,
    "Environment_Scopeable_Indicator" boolean NOT NULL DEFAULT TRUE
);

CREATE TABLE "Roles" (
    "Role_Id" serial PRIMARY KEY,
    "Role_Name" varchar NOT NULL UNIQUE,
    "Role_Description" text
);

CREATE TABLE "RoleTasks" (
    "Role_Id" integer NOT NULL REFERENCES "Roles" ON DELETE CASCADE,
    "Task_Id" integer NOT NULL REFERENCES "Tasks" ON DELETE CASCADE,
    PRIMARY KEY ("Role_Id", "Task_Id")
);

CREATE TABLE "LogMessages" (
    "LogMessage_Id" serial PRIMARY KEY,
    "Logged_Date" timestamptz NOT NULL DEFAULT now(),
    "Message_Text" text NOT NULL,
    "Message_Level" integer NOT NULL,
    "Category_Name" varchar,
    "Details_Bytes" bytea,
    "Application_Id" integer,
    "EventListener_Id" integer,
    "Server_Id" integer,
    "ShowNotification_Indicator" boolean NOT NULL DEFAULT FALSE
);

CREATE TABLE "ClusterNodes" (
    "ClusterNode_Id" serial PRIMARY KEY,
    "Node_Name" varchar NOT NULL,
    "NodeType_Code" char(1) NOT NULL,
    "Node_Configuration" xml,
    "MessengerEndpointAddress_Text" varchar,
    "LastCheckIn_Date" timestamptz NOT NULL DEFAULT now(),
    "Primary_Indicator" boolean NOT NULL DEFAULT FALSE,
    UNIQUE ("Node_Name", "NodeType_Code")
);

CREATE TABLE "NodeMessages" (
    "NodeMessage_Id" serial PRIMARY KEY,
    "Source_ClusterNode_Id" integer,
    "Target_ClusterNode_Id" integer,
    "Message_Bytes" bytea NOT NULL,
    "ResponseTo_NodeMessage_Id" integer,
    "ResponseExpected_Indicator" boolean NOT NULL DEFAULT FALSE,
    "Created_Date" timestamptz NOT NULL DEFAULT now()
);

CREATE TABLE "Notifications" (
    "Notification_Id" serial PRIMARY KEY,
    "Subject_Text" text,
    "Body_Text" text,
    "Read_Indicator" boolean NOT NULL DEFAULT FALSE,
    "Created_Date" timestamptz NOT NULL DEFAULT now()
);

-- Applications, releases, builds, pipelines
CREATE TABLE "ApplicationGroups" (
    "ApplicationGroup_Id" serial PRIMARY KEY,
    "ApplicationGroup_Name" varchar NOT NULL UNIQUE,
    "ApplicationGroup_Description" text,
    "Parent_ApplicationGroup_Id" integer REFERENCES "ApplicationGroups"
);

CREATE TABLE "Applications" (
    "Application_Id" serial PRIMARY KEY,
    "Application_Name" varchar NOT NULL UNIQUE,
    "Application_Description" text,
    "ApplicationGroup_Id" integer REFERENCES "ApplicationGroups" ON DELETE SET NULL,
    "ReleaseNumber_Scheme_Name" varchar,
    "BuildNumber_Scheme_Name" varchar,
    "ApplicationConfiguration_Xml" xml,
    "Raft_Name" varchar,
    "Active_Indicator" boolean NOT NULL DEFAULT TRUE,
    "CreatedBy_User_Name" varchar,
    "CreatedOn_Date" timestamptz NOT NULL DEFAULT now(),
    "ModifiedBy_User_Name" varchar,
    "ModifiedOn_Date" timestamptz NOT NULL DEFAULT now()
);

CREATE TABLE "Environments" (
    "Environment_Id" serial PRIMARY KEY,
    "Environment_Name" varchar NOT NULL UNIQUE,
    "Environment_Description" text,
    "Parent_Environment_Id" integer REFERENCES "Environments",
    "Active_Indicator" boolean NOT NULL DEFAULT TRUE,
    "Display_Sequence" integer NOT NULL DEFAULT 0
);

CREATE TABLE "Privileges" (
    "Privilege_Id" serial PRIMARY KEY,
    "Principal_Name" varchar NOT NULL,
    "PrincipalType_Code" char(1) NOT NULL,
    "Role_Id" integer NOT NULL REFERENCES "Roles" ON DELETE CASCADE,
    "ApplicationGroup_Id" integer REFERENCES "ApplicationGroups" ON DELETE CASCADE,
    "Application_Id" integer REFERENCES "Applications" ON DELETE CASCADE,
    "Environment_Id" integer REFERENCES "Environments" ON DELETE CASCADE,
    "PrivilegeType_Code" char(1) NOT NULL
);

CREATE TABLE "Pipelines" (
    "Pipeline_Id" serial PRIMARY KEY,
    "Pipeline_Name" varchar NOT NULL,
    "Application_Id" integer REFERENCES "Applications" ON DELETE CASCADE,
    "Pipeline_Configuration" xml,
    "Pipeline_Color" varchar,
    "ModifiedBy_User_Name" varchar,
    "ModifiedOn_Date" timestamptz NOT NULL DEFAULT now()
);

CREATE TABLE "Releases" (
    "Release_Id" serial PRIMARY KEY,
    "Application_Id" integer NOT NULL REFERENCES "Applications" ON DELETE CASCADE,
    "Release_Number" varchar NOT NULL,
    "Release_Name" varchar,
    "Release_Sequence" bigint NOT NULL,
    "ReleaseStatus_Name" varchar NOT NULL DEFAULT 'Active',
    "Pipeline_Name" varchar,
    "ReleaseTemplate_Name" varchar,
    "Notes_Text" text,
    "Target_Date" timestamptz,
    "Furthest_Build_Number" varchar,
    "CIProject_Name" varchar,
    "CIScope_Name" varchar,
    "GitRepository_Name" varchar,
    "GitBranch_Name" varchar,
    "CreatedBy_User_Name" varchar,
    "CreatedOn_Date" timestamptz NOT NULL DEFAULT now(),
    "ModifiedBy_User_Name" varchar,
    "ModifiedOn_Date" timestamptz NOT NULL DEFAULT now(),
    "CancelledBy_User_Name" varchar,
    "CancelledOn_Date" timestamptz,
    "CancelledReason_Text" varchar,
    "Workflow_Id" integer, -- the older pages' workflow of the release (550_procs_releases.sql)
    UNIQUE ("Application_Id", "Release_Number")
);

CREATE TABLE "ReleaseConfigurationFiles" (
    "Release_Id" integer NOT NULL REFERENCES "Releases" ON DELETE CASCADE,
    "ConfigurationFile_Id" integer NOT NULL,
    "Version_Number" integer,
    PRIMARY KEY ("Release_Id", "ConfigurationFile_Id")
);

CREATE TABLE "ReleaseNotes" (
    "Release_Id" integer NOT NULL REFERENCES "Releases" ON DELETE CASCADE,
    "ReleaseNote_Sequence" integer NOT NULL,
    "Build_Id" integer,
    "Notes_Text" text,
    "CreatedBy_User_Name" varchar,
    "CreatedOn_Date" timestamptz NOT NULL DEFAULT now(),
    PRIMARY KEY ("Release_Id", "ReleaseNote_Sequence")
);

CREATE TABLE "ReleaseTargetDates" (
    "ReleaseTargetDate_Id" serial PRIMARY KEY,
    "Release_Id" integer NOT NULL REFERENCES "Releases" ON DELETE CASCADE,
    "Target_Name" varchar,
    "Start_Date" timestamptz,
    "End_Date" timestamptz
);

CREATE TABLE "Builds" (
    "Build_Id" serial PRIMARY KEY,
    "Application_Id" integer NOT NULL REFERENCES "Applications" ON DELETE CASCADE,
    "Release_Id" integer REFERENCES "Releases" ON DELETE CASCADE,
    "Build_Number" varchar NOT NULL,
    "Build_Sequence" integer NOT NULL,
    "BuildStatus_Name" varchar NOT NULL DEFAULT 'Active',
    "Pipeline_Name" varchar,
    "BuildConfiguration_Xml" xml,
    "Furthest_PipelineStage_Name" varchar,
    "CIProject_Name" varchar,
    "CIBuild_Id" varchar,
    "GitRepository_Name" varchar,
    "GitBranch_Name" varchar,
    "GitCommit_Hash" bytea,
    "DockerRepository_Name" varchar,
    "Rejection_Notes" varchar,
    "RejectedBy_User_Name" varchar,
    "Rejected_Date" timestamptz,
    "CreatedBy_User_Name" varchar,
    "CreatedOn_Date" timestamptz NOT NULL DEFAULT now(),
    "ModifiedBy_User_Name" varchar,
    "ModifiedOn_Date" timestamptz NOT NULL DEFAULT now()
);
CREATE UNIQUE INDEX "Builds_Number" ON "Builds" ("Application_Id", COALESCE("Release_Id", 0), "Build_Number");

CREATE TABLE "BuildNotes" (
    "Build_Id" integer NOT NULL REFERENCES "Builds" ON DELETE CASCADE,
    "BuildNote_Sequence" integer NOT NULL,
    "Notes_Text" text,
    "CreatedBy_User_Name" varchar,
    "CreatedOn_Date" timestamptz NOT NULL DEFAULT now(),
    PRIMARY KEY ("Build_Id", "BuildNote_Sequence")
);

CREATE TABLE "BuildVariables" (
    "Build_Id" integer NOT NULL REFERENCES "Builds" ON DELETE CASCADE,
    "Variable_Name" varchar NOT NULL,
    "Variable_Value" bytea,
    "ValueType_Code" char(1) NOT NULL DEFAULT 'S',
    "Sensitive_Indicator" boolean NOT NULL DEFAULT FALSE,
    "EvaluateVariables_Indicator" boolean NOT NULL DEFAULT FALSE,
    PRIMARY KEY ("Build_Id", "Variable_Name")
);

CREATE TABLE "BuildPromotions" (
    "Promotion_Id" serial PRIMARY KEY,
    "Build_Id" integer NOT NULL REFERENCES "Builds" ON DELETE CASCADE,
    "PipelineStage_Name" varchar,
    "PromotionStatus_Name" varchar NOT NULL DEFAULT 'AwaitingExecution',
    "Comments_Text" varchar,
    "StatusOverriddenReason_Text" varchar,
    "StatusOverriddenBy_User_Name" varchar,
    "StatusOverridden_Date" timestamptz,
    "Forced_Indicator" boolean NOT NULL DEFAULT FALSE,
    "PromotedBy_User_Name" varchar,
    "Promoted_Date" timestamptz NOT NULL DEFAULT now()
);

-- Executions (030_executions.sql)
-- ExecutionMode_Code: B pipeline stage target, S pipeline stage, P build completion, H ad-hoc build,
-- T build trigger, E event listener, M manual, R retention policy, D change script.
-- ExecutionRunState_Code: P pending, X executing, C completed. ExecutionStatus_Code: S normal, W warning, E error.
CREATE TABLE "Executions" (
    "Execution_Id" serial PRIMARY KEY,
    "ExecutionMode_Code" char(1) NOT NULL,
    "ExecutionRunState_Code" char(1) NOT NULL DEFAULT 'P',
    "ExecutionStatus_Code" char(1) NOT NULL DEFAULT 'S',
    "Start_Date" timestamptz NOT NULL DEFAULT now(),
    "End_Date" timestamptz,
    "Application_Id" integer REFERENCES "Applications" ON DELETE CASCADE,
    "Build_Id" integer REFERENCES "Builds" ON DELETE CASCADE,
    "Promotion_Id" integer REFERENCES "BuildPromotions" ON DELETE CASCADE,
    "Environment_Id" integer REFERENCES "Environments" ON DELETE SET NULL,
    "Server_Id" integer,
    "Plan_Name" varchar,
    "PipelineStageTarget_Index" integer,
    "PipelineStageDeploymentExecution_Id" integer,
    "ExecutionType_Name" varchar,
    "Execution_Configuration" xml,
    "PlanText_Bytes" bytea,
    "EventOccurrence_Id" integer,
    "RetentionPolicy_Id" integer,
    "RepositoryMonitor_Id" integer,
    "Simulation_Indicator" boolean NOT NULL DEFAULT FALSE,
    "AssignClusterNode_Indicator" boolean NOT NULL DEFAULT TRUE,
    "ClusterNode_Id" integer,
    "CreatedBy_User_Name" varchar,
    "CreatedOn_Date" timestamptz NOT NULL DEFAULT now(),
    "CanceledBy_User_Name" varchar,
    "CanceledOn_Date" timestamptz
);
