-- The older issue tracking of an application: an issue tracker provider, the categories and the filter
-- settings (persisted-object XML) that pick the application's issues, and whether issues may also be
-- created in the program itself. The columns join Applications_Extended at its end.

ALTER TABLE "Applications"
    ADD COLUMN "IssueTracking_Provider_Id" integer REFERENCES "Providers" ON DELETE SET NULL,
    ADD COLUMN "IssueTracking_CategoryIdList_Text" text,
    ADD COLUMN "IssueTracking_Filter_Configuration" text,
    ADD COLUMN "IssueTracking_AllowBuildMasterIssues_Indicator" boolean NOT NULL DEFAULT TRUE;

CREATE OR REPLACE VIEW "Applications_Extended" AS
SELECT A."Application_Id", A."Application_Name", A."Application_Description", A."ApplicationGroup_Id",
       A."ReleaseNumber_Scheme_Name", A."BuildNumber_Scheme_Name", A."ApplicationConfiguration_Xml", A."Raft_Name",
       A."Active_Indicator", A."CreatedBy_User_Name", A."CreatedOn_Date", A."ModifiedBy_User_Name", A."ModifiedOn_Date",
       AG."ApplicationGroup_Name",
       A."IssueTracking_Provider_Id", A."IssueTracking_CategoryIdList_Text", A."IssueTracking_Filter_Configuration",
       A."IssueTracking_AllowBuildMasterIssues_Indicator"
  FROM "Applications" A
       LEFT JOIN "ApplicationGroups" AG ON AG."ApplicationGroup_Id" = A."ApplicationGroup_Id";

-- Sets the application's issue tracker and its settings; a null AllowBuildMasterIssues keeps the current value.
CREATE PROCEDURE "Applications_SetIssueTracker"("Application_Id" integer, "IssueTracking_Provider_Id" integer,
    "IssueTracking_CategoryIdList_Text" text, "IssueTracking_Filter_Configuration" text, "IssueTracking_AllowBuildMasterIssues_Indicator" boolean)
LANGUAGE sql AS $$
    UPDATE "Applications" A
       SET "IssueTracking_Provider_Id" = $2, "IssueTracking_CategoryIdList_Text" = $3, "IssueTracking_Filter_Configuration" = $4,
           "IssueTracking_AllowBuildMasterIssues_Indicator" = COALESCE($5, A."IssueTracking_AllowBuildMasterIssues_Indicator"),
           "ModifiedBy_User_Name" = "Session_GetUserName"(), "ModifiedOn_Date" = now()
     WHERE A."Application_Id" = $1
$$;
