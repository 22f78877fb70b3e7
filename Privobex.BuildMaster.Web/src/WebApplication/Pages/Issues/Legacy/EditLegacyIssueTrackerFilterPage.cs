/*
 * Lets a user edit the per-application settings of the issue tracker configured for an
 * application, shown as a modal page. The page throws when the application has no provider id,
 * redirects to the general issue tracker editor when the provider is not an
 * IssueTrackerConnectionBase, and otherwise adds a nested editor host. The host must be
 * initialized before it renders, because its editor context is created in Initialize. It loads the
 * saved settings from persisted-object XML, or asks the provider for defaults when none are saved,
 * and on save writes the serialized form back to the application row. A successful save closes the
 * modal with a true result.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.IssueTrackerConnections;
using Privobex.BuildMaster.Extensibility.Providers.IssueTracking;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Serialization;
using Privobex.Web.PageFree;
using Tables = Privobex.BuildMaster.Data.Tables;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Issues.Legacy
{
    [ApplicationCanonicalUrl("/issues/legacy/filter")]
    [ModalPage(MinimumWidth = 640, MinimumHeight = 300)]
    [PageTitle("Edit Legacy Issue Tracker Provider")]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.EditApplicationIssueSources)]
    internal sealed class EditLegacyIssueTrackerFilterPage : ApplicationPageBase
    {
        public static string BuildUrl(int applicationId)
        {
            return ApplicationPageBase.BuildBaseUrl<EditLegacyIssueTrackerFilterPage>(applicationId);
        }

        protected override void CreateChildControls()
        {
            if (!this.ApplicationRow.IssueTracking_Provider_Id.HasValue)
                throw new InvalidOperationException("There is no issue tracking provider configured for this application.");

            // The provider is created only for this type check and is disposed at once; the check
            // matters because Initialize below asks for an IssueTrackerConnectionBase when no
            // settings are saved yet.
            using (var provider = Util.Providers.CreateProviderFromId<IssueTrackingProviderBase>(this.ApplicationRow.IssueTracking_Provider_Id.Value))
            {
                if (!(provider is IssueTrackerConnectionBase))
                    this.Response.Redirect(EditIssueTrackerPage.BuildUrl(this.ApplicationId));
            }

            var host = new IssueTrackerApplicationConfigurationEditorHost();
            host.Initialize(this.ApplicationRow);
            host.ExtensionSaved += (s, e) => this.CloseModalWindow(true);
            this.MainContent.Add(host);
        }

        private sealed class IssueTrackerApplicationConfigurationEditorHost : ExtensionEditorHostBase<IssueTrackerApplicationConfigurationBase>
        {
            /// <summary>
            /// Assigned only by Initialize; CreateEditorContext returns it as is, so it is null
            /// until Initialize has run.
            /// </summary>
            private EditContext context;

            protected override string FriendlyExtensionComponentName => "Issue Tracker Application Configuration";

            protected override ExtensionEditorContext CreateEditorContext()
            {
                return this.context;
            }

            protected override void SaveExtension()
            {
                // The provider id comes from the context snapshot, so saving rewrites only the
                // serialized settings and leaves the provider id it was loaded with.
                var instance = this.ExtensionEditor.CreateFromForm();
                DB.Applications_SetIssueTracker(
                    this.context.ApplicationId,
                    this.context.IssueTrackingProviderId,
                    null,
                    Persistence.SerializeToPersistedObjectXml(instance)
                );
            }

            /// <summary>
            /// Saved XML is deserialized and cast, which throws if it holds another type; otherwise
            /// defaults come from the provider. IssueTracking_Provider_Id.Value throws when the id
            /// is null, which the page rules out before calling this.
            /// </summary>
            public void Initialize(Tables.Applications_Extended application)
            {
                this.context = new EditContext(application);

                IssueTrackerApplicationConfigurationBase instance;
                if (!string.IsNullOrEmpty(application.IssueTracking_Filter_Configuration))
                {
                    instance = (IssueTrackerApplicationConfigurationBase)Privobex.Serialization.Persistence.DeserializeFromPersistedObjectXml(application.IssueTracking_Filter_Configuration);
                }
                else
                {
                    using (var provider = Util.Providers.CreateProviderFromId<IssueTrackerConnectionBase>(application.IssueTracking_Provider_Id.Value))
                    {
                        instance = provider.GetDefaultApplicationConfiguration(application.Application_Id);
                    }
                }

                base.InitializeExistingInstance(instance);
            }

            /// <summary>
            /// Copies the three ids from the row once, so later saves use the values present when
            /// the page was built.
            /// </summary>
            private sealed class EditContext : ExtensionEditorContext, IIssueTrackerApplicationConfigurationEditorContext
            {
                public EditContext(Tables.Applications_Extended application)
                {
                    this.ApplicationGroupId = application.ApplicationGroup_Id;
                    this.ApplicationId = application.Application_Id;
                    this.IssueTrackingProviderId = application.IssueTracking_Provider_Id;
                }

                public int? ApplicationGroupId { get; private set; }
                public int ApplicationId { get; private set; }
                public int? IssueTrackingProviderId { get; private set; }
            }
        }
    }
}
