/*
 * Holds the environment, application, release and build identifiers that a promotion requirement
 * state editor receives as its edit context. Values are fixed by the constructor because the
 * setters are private.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.PromotionRequirements;

namespace Privobex.BuildMaster.Web.Controls.Extensions.Internal
{
    public sealed class PromotionRequirementStateEditorContext : ExtensionEditorContext
    {
        /// <summary>
        /// Arguments are stored as given, with no checks, so null or empty release and build
        /// numbers pass through unchanged.
        /// </summary>
        public PromotionRequirementStateEditorContext(int environmentId, int applicationId, string releaseNumber, string buildNumber)
        {
            this.EnvironmentId = environmentId;
            this.ApplicationId = applicationId;
            this.ReleaseNumber = releaseNumber;
            this.BuildNumber = buildNumber;
        }

        public int EnvironmentId { get; private set; }
        public int ApplicationId { get; private set; }
        public string ReleaseNumber { get; private set; }
        public string BuildNumber { get; private set; }
    }
}
