/*
 * Hosts the editor for an application's issue-tracker configuration. Initialize must run first. It
 * builds the edit context from the application row and loads the stored configuration XML, or the
 * provider's default configuration when none is stored. It then hands that instance to the base
 * editor. On save, the form is turned into a configuration and serialized to persisted-object XML.
 * That XML is written through DB.Applications_SetIssueTracker under the application id and
 * provider id captured at Initialize.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.IssueTrackerConnections;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Extensions
{
    internal sealed class IssueTrackerApplicationConfigurationEditorHost : ExtensionEditorHostBase<IssueTrackerApplicationConfigurationBase>
    {
        private EditContext context;

        protected override string FriendlyExtensionComponentName
        {
            get { return "Issue Tracker Application Configuration"; }
        }

        protected override ExtensionEditorContext CreateEditorContext()
        {
            // This is null until Initialize has run.
            return this.context;
        }

        protected override void SaveExtension()
        {
            var config = this.ExtensionEditor.CreateFromForm();

            DB.Applications_SetIssueTracker(
                this.context.ApplicationId,
                this.context.IssueTrackingProviderId,
                null,
                Persistence.SerializeToPersistedObjectXml(config),
                null
            );

        }

        public void Initialize(Data.Tables.Applications_Extended application)
        {
            this.context = new EditContext(application);

            IssueTrackerApplicationConfigurationBase instance;
            if (!String.IsNullOrEmpty(application.IssueTracking_Filter_Configuration))
            {
                instance = (IssueTrackerApplicationConfigurationBase)Persistence.DeserializeFromPersistedObjectXml(application.IssueTracking_Filter_Configuration);
            }
            else
            {
                // With no stored configuration, the application must have a provider id, since
                // .Value throws on null.
                var provider = Util.Providers.CreateProviderFromId<IssueTrackerConnectionBase>(application.IssueTracking_Provider_Id.Value);
                try
                {
                    instance = provider.GetDefaultApplicationConfiguration(application.Application_Id);
                }
                finally
                {
                    // The provider is disposed even when fetching the default configuration
                    // throws.
                    if (provider != null)
                        provider.Dispose();
                }
            }

            base.InitializeExistingInstance(instance);
        }

        /// <summary>
        /// Captures the application group, application and provider ids once from the row. The
        /// setters are private, so they stay fixed for the editor's lifetime.
        /// </summary>
        private sealed class EditContext : ExtensionEditorContext, IIssueTrackerApplicationConfigurationEditorContext
        {
            public EditContext(Data.Tables.Applications_Extended application)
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
