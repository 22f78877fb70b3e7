/*
 * Reads feature levels from the database through the Features_GetFeatureLevel stored procedure and
 * compares them with a required level. Each enabled check calls its matching getter, which runs
 * the procedure and reads its Feature_Level output, mapping a null output to FeatureLevels.None.
 */
using Privobex.BuildMaster.Data;

namespace Privobex.BuildMaster.Features
{
    public static class FeatureUtil
    {
        public static bool FeatureEnabled(string featureCode, FeatureLevels featureLevel, int? applicationId)
        {
            // This relies on the underlying values of FeatureLevels being ordered: a requested
            // level at or below the stored one counts as enabled.
            return featureLevel <= GetFeatureLevel(featureCode, applicationId);
        }

        public static FeatureLevels GetFeatureLevel(string featureCode, int? applicationId)
        {
            FeatureCodes.Validate(featureCode);
            var results = StoredProcs.Features_GetFeatureLevel(featureCode, applicationId, null);
            results.ExecuteNonQuery();
            return (FeatureLevels)(results.Feature_Level ?? (int)FeatureLevels.None);
        }

        public static bool SystemFeatureEnabled(FeatureLevels featureLevel)
        {
            return featureLevel <= GetSystemFeatureLevel();
        }

        public static FeatureLevels GetSystemFeatureLevel()
        {
            // With no feature code and no application ID, the same procedure is queried for the
            // system-wide level. A null output again maps to None.
            var results = StoredProcs.Features_GetFeatureLevel(null, null, null);
            results.ExecuteNonQuery();
            return (FeatureLevels)(results.Feature_Level ?? (int)FeatureLevels.None);
        }
    }
}
