/*
 * Produces a readable label for a retention policy row. It returns the stored name when one is
 * set. Otherwise it builds a sentence from the purge type code, an optional environment, the
 * application or group, and the two filter flags.
 */
using System;
using System.Text;
using Privobex.Data;

namespace Privobex.BuildMaster.RetentionPolicies
{
    public static class Extensions
    {
        public static string GetFriendlyName(this Data.Tables.RetentionPolicies_Extended policy)
        {
            if (policy == null)
                throw new ArgumentNullException(nameof(policy));

            // Only a null name triggers generation, so an empty stored name is returned as is.
            return policy.RetentionPolicy_Name ?? GenerateName(policy);
        }
        public static string GenerateName(this Data.Tables.RetentionPolicies_Extended policy)
        {
            if (policy == null)
                throw new ArgumentNullException(nameof(policy));

            const int buffSize = 100;
            // For example, code "B" with environment "Prod", the rejected flag set and application
            // "Web" gives "Delete Prod rejected builds in Web".
            var b = new StringBuilder("Delete ", buffSize);
            if (policy.PurgeIn_Environment_Name != null)
                b.Append(policy.PurgeIn_Environment_Name).Append(' ');

            // The code is matched here ignoring case.
            b.Append(policy.PurgeType_Code.Switch<string, string>(StringComparer.OrdinalIgnoreCase)
                .Case("A", "artifacts")
                .Case("B", () => policy.PurgeIn_OnlyRejectedBuilds_Indicator ? "rejected builds" : "builds")
                .Case("R", () => policy.PurgeIn_OnlyDeployedReleases_Indicator ? "deployed releases" : "releases")
                .Case("L", "execution logs")
                .End()
            );

            if (policy.PurgeIn_Application_Name != null || policy.PurgeIn_ApplicationGroup_Name != null)
            {
                b.Append(" in ");
                // When both are set, the application name wins over the group name.
                b.Append(policy.PurgeIn_Application_Name ?? policy.PurgeIn_ApplicationGroup_Name);
            }

            // A filter flag for a different purge type becomes a trailing qualifier, so code "A"
            // with the rejected flag gives "Delete artifacts for rejected builds".
            if ((policy.PurgeType_Code != "B") && policy.PurgeIn_OnlyRejectedBuilds_Indicator)
            {
                b.Append(" for rejected builds");
            }

            if ((policy.PurgeType_Code != "R") && policy.PurgeIn_OnlyDeployedReleases_Indicator)
            {
                b.Append(" in deployed releases");
            }

            return b.ToString();
        }
    }
}
