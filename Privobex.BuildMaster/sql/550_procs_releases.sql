-- The older calls of releases that the recipes make (StoredProcsOlder.cs): a release of a workflow, with its
-- target date, notes and deployables; its sortable number; a release note of a build named by number. Each
-- stands beside the current form of the same name, which takes other arguments.

ALTER TABLE "Releases" ADD FOREIGN KEY ("Workflow_Id") REFERENCES "Workflows" ON DELETE SET NULL;

-- Creates the release, or updates the one of that number; with ReleaseDeployables_Xml
-- (<ReleaseDeployables><ReleaseDeployable Deployable_Id=".." InclusionType_Code=".."/></ReleaseDeployables>)
-- its deployables become the ones listed.
CREATE PROCEDURE "Releases_CreateOrUpdateRelease"("Application_Id" integer, "Release_Number" varchar, "Workflow_Id" integer,
    "Target_Date" timestamptz, "Release_Name" varchar, "Notes_Text" text, "ReleaseDeployables_Xml" text)
LANGUAGE sql AS $$
    INSERT INTO "Releases" ("Application_Id", "Release_Number", "Workflow_Id", "Target_Date", "Release_Name", "Notes_Text", "Release_Sequence",
        "CreatedBy_User_Name", "ModifiedBy_User_Name")
    VALUES ($1, $2, $3, $4, COALESCE($5, $2), $6,
            (SELECT COALESCE(max(R."Release_Sequence"), 0) + 1 FROM "Releases" R WHERE R."Application_Id" = $1),
            "Session_GetUserName"(), "Session_GetUserName"())
    ON CONFLICT ("Application_Id", "Release_Number") DO UPDATE
        SET "Workflow_Id" = COALESCE(EXCLUDED."Workflow_Id", "Releases"."Workflow_Id"),
            "Target_Date" = EXCLUDED."Target_Date",
            "Release_Name" = EXCLUDED."Release_Name",
            "Notes_Text" = EXCLUDED."Notes_Text",
            "ModifiedBy_User_Name" = EXCLUDED."ModifiedBy_User_Name",
            "ModifiedOn_Date" = now();
    DELETE FROM "ReleaseDeployables" RD USING "Releases" R
     WHERE $7 IS NOT NULL AND RD."Release_Id" = R."Release_Id" AND R."Application_Id" = $1 AND R."Release_Number" = $2;
    INSERT INTO "ReleaseDeployables" ("Release_Id", "Deployable_Id", "InclusionType_Code")
    SELECT R."Release_Id", (xpath('/*/@Deployable_Id', D))[1]::text::integer, COALESCE((xpath('/*/@InclusionType_Code', D))[1]::text, 'I')
      FROM "Releases" R, unnest(xpath('/ReleaseDeployables/ReleaseDeployable', $7::xml)) D
     WHERE R."Application_Id" = $1 AND R."Release_Number" = $2;
$$;

-- The number releases sort by (their sequence in the application, as change scripts are ordered).
CREATE FUNCTION "Releases_GetSortableReleaseNumber"("Application_Id" integer, "Release_Number" varchar, INOUT "Numeric_Release_Number" bigint)
LANGUAGE sql STABLE AS $$
    SELECT R."Release_Sequence" FROM "Releases" R WHERE R."Application_Id" = $1 AND R."Release_Number" = $2
$$;

-- A new note (no sequence) or the note at ReleaseNote_Sequence of the release, for the build of that number when
-- given. (The older call's promotion has no counterpart on a note.)
CREATE PROCEDURE "Releases_CreateOrUpdateReleaseNote"("Application_Id" integer, "Release_Number" varchar, "ReleaseNote_Sequence" integer,
    "Build_Number" varchar, "Promotion_Id" integer, "Notes_Text" text)
LANGUAGE plpgsql AS $$
BEGIN
    PERFORM "Releases_CreateOrUpdateReleaseNote"(R."Release_Id", $6, B."Build_Id", $3)
       FROM "Releases" R
       LEFT JOIN "Builds" B ON B."Release_Id" = R."Release_Id" AND B."Build_Number" = $4
      WHERE R."Application_Id" = $1 AND R."Release_Number" = $2;
END $$;
