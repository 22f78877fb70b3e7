-- A release's target date is its "Target" date: writing that row of ReleaseTargetDates sets
-- Releases.Target_Date, which the next release's schedule is counted from.

CREATE FUNCTION "ReleaseTargetDates_SetReleaseTargetDate"() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    IF NEW."Target_Name" = 'Target' THEN
        UPDATE "Releases" R SET "Target_Date" = NEW."Start_Date" WHERE R."Release_Id" = NEW."Release_Id";
    END IF;
    RETURN NEW;
END $$;

CREATE TRIGGER "ReleaseTargetDates_SetReleaseTargetDate" AFTER INSERT OR UPDATE ON "ReleaseTargetDates"
    FOR EACH ROW EXECUTE FUNCTION "ReleaseTargetDates_SetReleaseTargetDate"();
