/*
 * Shows a modal form for creating or editing an issue source, then saves it. When an id is in the
 * query string, the stored record is loaded and turned into a live instance, and that instance's
 * runtime type replaces the requested type. Without an id, the type from the query string is used
 * to build a new instance. Users without operations-wide rights get a privilege check before the
 * form is built and again on save. The save handler copies the editor's values into the instance
 * and serializes it, stores it with a name and scope, and then either redirects to a local return
 * URL or closes the modal.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.IssueSources;
using Privobex.Extensibility.SecureResources;
using Privobex.Security;
using Privobex.Web;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Editors;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Issues
{
    [PageTitle("Create Issue Source")]
    [CanonicalUrl("/administration/issue-sources/edit")]
    [ModalPage]
    internal sealed class EditIssueSourcePage : BuildMasterSimplePage
    {
        [QualifiedTypeQueryStringArgument(IsOptional = true)]
        public Type IssueSourceType { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? IssueSourceId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string ReturnUrl { get; set; }

        /// <summary>
        /// Builds a link to this page. Each parameter fills the query-string property of the same
        /// name, and all four are optional, matching the IsOptional arguments.
        /// </summary>
        public static string BuildUrl(int? issueSourceId = null, Type type = null, string returnUrl = null, int? applicationId = null)
        {
            return HttpArgumentProvider.BuildUrl<EditIssueSourcePage>
            (
                Arg("IssueSourceType", type),
                Arg("IssueSourceId", issueSourceId),
                Arg("ReturnUrl", returnUrl),
                Arg("ApplicationId", applicationId)
            );
        }

        protected override async Task CreateChildControlsAsync()
        {
            IssueSource issueSourceInstance = null;
            IssueSources_Extended issueSourceData = null;

            if (this.IssueSourceId != null)
            {
                issueSourceData = DB.IssueSources_GetIssueSource(this.IssueSourceId);
                // The try covers only turning the stored record into an instance. On failure the
                // page shows the error with a close button and returns, so no form is built for a
                // type that cannot be created.
                try
                {
                    issueSourceInstance = Factory.CreateIssueSource(issueSourceData);
                    // Overwrites any type given in the query string, so the editor, the default
                    // name and the resource filter follow the stored record's real type.
                    this.IssueSourceType = issueSourceInstance.GetType();
                }
                catch (Exception ex)
                {
                    this.MainContent.Add(
                        InfoBox.Error(new P("Error loading issue source. This is typically caused when the extension that contains the issue source is not installed or loaded.", "Error was: " + ex.Message)),
                        new ActionButtonContainer(new CloseModalButtonLink())
                    );
                    return;
                }
            }

            if (issueSourceInstance != null)
                this.Title = "Edit Issue Source";

            bool lockApplications = false;
            // Operations-wide rights skip this check. Other users need the per-application task
            // for the record's group and application, or for the query-string ApplicationId on a
            // new source. Setting lockApplications restricts the picker and triggers a second
            // check on save.
            if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.Operations_ManageOperationProviders))
            {
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.Applications_ManageIssueSources, issueSourceData?.ApplicationGroup_Id, issueSourceData != null ? issueSourceData.Application_Id : this.ApplicationId);
                lockApplications = true;
            }

            // For example, a type whose display name is "Tracker", opened with ApplicationId 5
            // where application 5 is named "Web", gets the default name "Tracker for Web". Without
            // a DisplayNameAttribute, the bare type name is used.
            var defaultName = this.IssueSourceType.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? this.IssueSourceType.Name;
            if (this.ApplicationId != null)
            {
                defaultName += " for " + ApplicationCache.GetApplication(this.ApplicationId.Value).Application_Name;
            }

            // The stored record's application takes precedence over the query string when
            // resolving resources and credentials.
            int? applicationIdForEditors = issueSourceData?.Application_Id ?? this.ApplicationId;

            // Keeps only the secure resources whose instance type is assignable to one of the
            // issue source's CompatibleResources. When nothing was loaded, a throwaway instance of
            // the type is created for each resource just to read that list.
            var ddlResources = new Select(SDK.GetSecureResources(new ResourceResolutionContext(applicationIdForEditors)).Select(info => new { info, types = (issueSourceInstance ?? (IssueSource)Activator.CreateInstance(this.IssueSourceType)).CompatibleResources })
                .Where(a => a.types.Any(t => t.IsAssignableFrom(a.info.InstanceType)))
                .Select(a => new Option(a.info.QualifiedName, a.info.QualifiedName))
            );
            // The blank-valued first entry lets the source run without a resource.
            ddlResources.Items.Insert(0, new Option("(anonymous)", ""));
            ddlResources.SelectedValue = issueSourceInstance?.ResourceName;

            var ddlApplicationsAndGroups = await ApplicationAndGroupPicker.CreateAsync(lockApplications);
            if (issueSourceData?.Application_Id != null)
                ddlApplicationsAndGroups.SelectedApplicationId = issueSourceData.Application_Id;
            else if (issueSourceData?.ApplicationGroup_Id != null)
                ddlApplicationsAndGroups.SelectedApplicationGroupId = issueSourceData.ApplicationGroup_Id;

            var txtName = new SimpleInput()
            {
                Value = issueSourceData?.IssueSource_Name,
                DefaultText = defaultName,
                ServerValidateIfNullOrEmpty = true,
                ServerValidate = val =>
                {
                    // Empty input falls back to the default name, so the "required" error appears
                    // only if the default is also blank.
                    val = AH.CoalesceString(val, defaultName);
                    if (string.IsNullOrEmpty(val?.Trim()))
                    {
                        return new ValidationResults(false, "Name is required.");
                    }

                    // Names are compared ignoring case. A match on the record being edited is not
                    // a conflict, so saving an unchanged name passes.
                    var conflict = DB.IssueSources_GetIssueSources(null).FirstOrDefault(s => string.Equals(val, s.IssueSource_Name, StringComparison.OrdinalIgnoreCase));
                    if (conflict != null && conflict.IssueSource_Id != this.IssueSourceId)
                    {
                        return new ValidationResults(false, "There is already an issue source with that name.");
                    }
                    return new ValidationResults(true);
                }
            };

            // The editor gets a callback rather than a value, so it reads the resource selection
            // at the time it needs it, with "" standing in for none.
            var ctlEditor = IssueSourceEditor.GetEditor(
                this.IssueSourceType,
                () => ddlResources.SelectedValue ?? ""
            );
            ctlEditor.EditorContext = new CredentialResolutionContext(applicationIdForEditors, null);
            if (issueSourceInstance != null)
                ctlEditor.BindToInstance(issueSourceInstance);

            var btnSubmit = new PostBackButtonLink(
                "Save Issue Source",
                () =>
                {
                    // Edits go onto the loaded instance. A new source starts from a fresh instance
                    // of the chosen type.
                    var instance = issueSourceInstance ?? (IssueSource)Activator.CreateInstance(this.IssueSourceType);
                    ctlEditor.WriteToInstance(instance);

                    int? applicationId = ddlApplicationsAndGroups.SelectedApplicationId;
                    int? applicationGroupId = ddlApplicationsAndGroups.SelectedApplicationGroupId;

                    if (lockApplications)
                    {
                        // The second check covers the scope actually being saved, because the
                        // picker's values come from the postback and may differ from what the
                        // first check saw.
                        WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.Applications_ManageIssueSources, applicationGroupId, this.ApplicationId ?? applicationId);
                    }

                    // A query-string ApplicationId overrides the picker's application. A null
                    // IssueSourceId goes to the create-or-update call as the id for a new record.
                    DB.IssueSources_CreateOrUpdateIssueSource(
                        AH.CoalesceString(txtName.Value, defaultName),
                        this.ApplicationId ?? applicationId,
                        applicationGroupId,
                        instance.SerializeToPersistedObjectXml(),
                        this.IssueSourceId
                    );

                    // Only local return URLs are followed; in every other case the modal just
                    // closes.
                    if (this.ReturnUrl != null && WUtil.IsLocalUrl(this.ReturnUrl))
                        this.RedirectAndCompleteRequest(this.ReturnUrl);
                    else
                        this.CloseModalWindow();
                }
            );

            // The picker is hidden when the application is fixed by the query string. The resource
            // list is hidden for types that implement an interface named IHasCredentials. Manual
            // Refresh appears only for an existing source and a user with operations-wide rights;
            // the "?? 0" only gives BuildUrl a value while the button is hidden.
            this.MainContent.Add(
                new SlimFormField("Source name:", txtName),
                new SlimFormField("Run for application/group:", ddlApplicationsAndGroups)
                {
                    Visible = this.ApplicationId == null
                },
                new SlimFormField("Resource:", ddlResources)
                {
                    Visible = this.IssueSourceType.GetInterface("IHasCredentials") == null
                },
                ctlEditor.EditorControl,
                new ActionButtonContainer(
                    new LeftAlignedButtonContainer(
                        new ButtonLink(RefreshExternalIssuesPage.BuildUrl(this.IssueSourceId ?? 0, this.ReturnUrl), "Manual Refresh")
                        {
                            Class = "button solid grey"
                        }
                    ) { Visible = (this.IssueSourceId != null && WebUserContext.CanPerformTask(BuildMasterSecuredTask.Operations_ManageOperationProviders))},
                    btnSubmit,
                    new CloseModalButtonLink
                    {
                        InnerText = "Cancel"
                    }
                )
            );
        }
    }
}
