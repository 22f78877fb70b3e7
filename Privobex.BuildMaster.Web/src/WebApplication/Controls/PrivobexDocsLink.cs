/*
 * Builds links to pages on the product's documentation site that open in a new window or tab. The
 * constructor joins a fixed site prefix, a relative path and a fixed set of tracking query
 * parameters into the href. Each static factory supplies one relative path and a default link text
 * that callers may override.
 */
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class PrivobexDocsLink : A
    {
        /// <summary>
        /// relativeDocsPath is concatenated as-is after a prefix ending in a slash and before a
        /// "?". A leading slash would double the slash, and a query string of its own would add a
        /// second "?".
        /// </summary>
        public PrivobexDocsLink(string relativeDocsPath, string text) : base("https://docs.vendor.example/docs/" + relativeDocsPath + "?utm_source=buildmaster&utm_medium=product&utm_campaign=buildmaster6", text)
        {
            // "_blank" keeps the BuildMaster page open while the documentation loads in another
            // window or tab.
            this.Target = "_blank";
        }

        /// <summary>
        /// Each factory returns a new instance, so callers can change one link's attributes without
        /// affecting others.
        /// </summary>
        public static PrivobexDocsLink BackingUpRestoringApplications(string text = "Backing Up & Restoring Applications Documentation")
        {
            return new PrivobexDocsLink("buildmaster/administration/applications/backup-restore", text);
        }

        /// <summary>
        /// The default parameter gives "Rafts Documentation" for Rafts(), while Rafts("here") shows
        /// "here" with the same target.
        /// </summary>
        public static PrivobexDocsLink Rafts(string text = "Rafts Documentation")
        {
            return new PrivobexDocsLink("buildmaster/administration/rafts", text);
        }

        public static PrivobexDocsLink Artifacts(string text = "BuildMaster-hosted Artifacts Documentation")
        {
            return new PrivobexDocsLink("buildmaster/ci-cd/continuous-integration/packaging/artifacts", text);
        }

        public static PrivobexDocsLink BackupRestore(string text = "Backing Up BuildMaster Documentation")
        {
            return new PrivobexDocsLink("buildmaster/installation-and-maintenance/backing-up", text);
        }

        public static PrivobexDocsLink InfrastructureSync(string text = "Infrastructure Synchronization Documentation")
        {
            return new PrivobexDocsLink("buildmaster/administration/agents-and-infrastructure/sync", text);
        }

        public static PrivobexDocsLink BuildMasterApiEndpoints(string text = "BuildMaster API Endpoints & Methods Documentation")
        {
            return new PrivobexDocsLink("buildmaster/reference/api/native", text);
        }

        public static PrivobexDocsLink ApplicationTemplates(string text = "Application Templates Documentation")
        {
            return new PrivobexDocsLink("buildmaster/applications/concepts/templates", text);
        }

        public static PrivobexDocsLink ContainerAndPackageSources(string text = "Container & Package Sources Documentation")
        {
            return new PrivobexDocsLink("buildmaster/ci-cd/continuous-integration/packaging/package-and-container-sources", text);
        }

        public static PrivobexDocsLink SetupTemplates(string text = "Setup Templates Documentation")
        {
            return new PrivobexDocsLink("buildmaster/applications/concepts/setup-templates", text);
        }

        public static PrivobexDocsLink ReleaseTemplates(string text = "Release Templates Documentation")
        {
            return new PrivobexDocsLink("buildmaster/releases/templates", text);
        }
        public static PrivobexDocsLink SecureResources(string text = "Resource Credential Documentation")
        {
            return new PrivobexDocsLink("buildmaster/administration/resource-credentials", text);
        }
        /// <summary>
        /// Points to the same page, with the same default text, as SecureResources.
        /// </summary>
        public static PrivobexDocsLink SecureCredentials(string text = "Resource Credential Documentation")
        {
            return new PrivobexDocsLink("buildmaster/administration/resource-credentials", text);
        }

        public static PrivobexDocsLink Environments(string text = "Environments Documentation")
        {
            return new PrivobexDocsLink("buildmaster/administration/agents-and-infrastructure/environments", text);
        }
    }
}
