/*
 * Renders a form for editing one release template stored as a raft item, and on save replaces that
 * item with a new JSON-serialized template built from the form. CreateChildControls loads the
 * template by ReleaseTemplateId and builds a pipeline picker, a default-deployables select, a
 * deployables picker and three variable editors. It then wires a save button whose postback
 * callback closes over those same control instances to read their values back. The callback turns
 * picked deployables into named entries, assembles the template, writes it under the same id and
 * redirects to the templates overview. EditReleaseTemplateTabs links this visual page with the
 * JSON editor page for the same template and application.
 */
using Privobex.BuildMaster.Rafts;
using System.Linq;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Pipelines;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.PageFree;
using Privobex.Serialization;
using Privobex.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.Variables;
using Privobex.Extensibility.RaftRepositories;
using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Pages.Releases;
using System.Web.UI;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.ReleaseTemplates
{
    using Applications = Privobex.BuildMaster.Applications;

    [CanonicalUrl("/release-templates/edit")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageReleases)]
    [AllowGlobalAccess]
    internal sealed class EditReleaseTemplatePage : BuildMasterSimplePage, ISecuredByApplication, IApplicationHandler
    {
        /// <summary>
        /// Identifies the template to load and is also the key the save handler writes back to, so
        /// loading and saving always target the same raft item.
        /// </summary>
        [RaftItemIdQueryStringArgument]
        public RaftItemId ReleaseTemplateId { get; set; }
        /// <summary>
        /// Kept apart from the application inside ReleaseTemplateId; the page uses this one for the
        /// pickers, the stage lookup, deciding which deployables count as imported, and every link
        /// it builds.
        /// </summary>
        public ApplicationId ApplicationId { get; set; }

        /// <summary>
        /// Security checks use the application carried by the template id, not the ApplicationId
        /// property.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.ReleaseTemplateId.ApplicationId;

        /// <summary>
        /// This builds the edit URL with the template id as the ReleaseTemplateId query argument,
        /// which the property above binds.
        /// </summary>
        public static string BuildUrl(ApplicationId applicationId, RaftItemId releaseTemplateId)
        {
            // The tabs control also calls this to link back to the visual editor, so both tabs
            // carry the same application and template ids.
            return BuildUrlBase<EditReleaseTemplatePage>(applicationId, Arg("ReleaseTemplateId", releaseTemplateId));
        }
        /// <summary>
        /// Every control is created here as a local, and the save callback captures those locals,
        /// so the callback reads exactly the instances that were rendered and posted back.
        /// </summary>
        protected override void CreateChildControls()
        {
            var templateLoad = Applications.ReleaseTemplate.LoadFromRaft(this.ReleaseTemplateId);
            // An invalid load redirects back to the list. Returning stops the page from building
            // its controls against a missing template.
            if (!templateLoad.Valid)
            {
                this.Context.Response.Redirect(ReleaseTemplatesOverviewPage.BuildUrl(this.ApplicationId));
                return;
            }
            var template = templateLoad.ReleaseTemplate;

            this.Title = "Edit Release Template";

            // The stored Pipeline string is parsed into a pipeline id in this application to
            // preselect the picker. On save, the selected item's display text, not its value, is
            // written back into Pipeline.
            var ddlPipeline = new PipelinePicker(this.ApplicationId, RaftItemId.TryParse(RaftItemType.Pipeline, this.ApplicationId, template.Pipeline));
            // This collects the stage names from every existing pipeline this application can
            // reach, with no duplicates and in sorted order. The deployment variable editor uses
            // it to offer stage choices.
            var ddlFilteredPipelineStages = PipelineCache.GetPipelinesAccessibleToApplication(this.ApplicationId)
                .Where(info => info.Exists)
                .SelectMany(info => info.Pipeline.Stages, (info, stage) => stage.Name)
                .Distinct()
                .OrderBy(s => s)
                .ToList();


            // Option values are the enum member names, so the save handler's Enum.TryParse maps
            // them straight back; choosing "Specify versions..." posts "SpecificVersions" and
            // parses to SpecificVersions.
            var ddlDefaultDeployables = new SelectList(
                new SelectListItem("From previous release", Applications.DefaultDeployableOption.PreviousRelease.ToString()),
                new SelectListItem("From previous release with same template", Applications.DefaultDeployableOption.PreviousReleaseSameTemplate.ToString()),
                new SelectListItem("Specify versions...", Applications.DefaultDeployableOption.SpecificVersions.ToString())
            )
            {
                SelectedValue = template?.DefaultDeployableOption.ToString()
            };

            // This picker takes the numeric application id rather than the ApplicationId wrapper,
            // and is read back through GetReleaseDeployables when saving.
            var ctlReleaseDeployables = new ReleaseDeployablesPicker(this.ApplicationId.Id, template);
            var ctlReleaseVariables = new TemplateVariableEditor(this.ApplicationId, template?.ReleaseVariables);
            var ctlBuildVariables = new TemplateVariableEditor(this.ApplicationId, template?.BuildVariables);
            // Only the deployment variable editor receives the stage list, since only deployment
            // variables are offered stage choices.
            var ctlDeploymentVariables = new TemplateVariableEditor(this.ApplicationId, template?.DeploymentVariables, ddlFilteredPipelineStages);

            // A deployable counts as imported when it references an application other than this
            // page's one, and its name is then prefixed with that application's name. For example,
            // deployable "Web" from application "Shared" is saved as "Shared::Web". If the
            // application is not found in the cache, the null name concatenates as empty, giving
            // "::Web". Local deployables keep their plain name.
            var btnSave = new PostBackButtonLink(
                "Save Release Template",
                () =>
                {
                    // Each picked deployable is looked up by id, and .First() throws if the lookup
                    // returns no row, so a deployable deleted after the page loaded makes the save
                    // fail.
                    var deployables = ctlReleaseDeployables.GetReleaseDeployables()
                        .Select(
                            d => new
                            {
                                d,
                                depData = DB.Applications_GetDeployable(d.DeployableId).First()
                            }
                        )
                        .Select(
                            d => new
                            {
                                d.d,
                                d.depData,
                                isImported = d.d.ReferencedApplicationId.HasValue && d.d.ReferencedApplicationId != this.ApplicationId
                            }
                        )
                        .Select(
                            d => 
                                new Applications.ReleaseDeployableTemplate
                                {
                                    Name = d.isImported ? 
                                        ApplicationCache.GetApplication(d.depData.Application_Id)?.Application_Name + "::" + d.depData.Deployable_Name : 
                                        d.depData.Deployable_Name,
                                    ReferencedReleaseNumber = d.d.ReferencedReleaseNumber
                                }
                        );

                    // The deployables query is lazy, so ToList here is where the database lookups
                    // actually run; a failed lookup throws before anything is written. Name is
                    // copied from the loaded template because the form shows it only as text. An
                    // unparsable default option falls back to PreviousRelease.
                    var newReleaseTemplate = new Applications.ReleaseTemplate
                    {
                        Name = template.Name,
                        Pipeline = ddlPipeline.Items.FirstOrDefault(i => i.Value == ddlPipeline.SelectedValue)?.Text,
                        Deployables = deployables.ToList(),
                        ReleaseVariables = ctlReleaseVariables.GetTemplateVariables(),
                        BuildVariables = ctlBuildVariables.GetTemplateVariables(),
                        DeploymentVariables = ctlDeploymentVariables.GetTemplateVariables(),
                        DefaultDeployableOption = Enum.TryParse(ddlDefaultDeployables.SelectedValue, out Applications.DefaultDeployableOption option) ? option : Applications.DefaultDeployableOption.PreviousRelease
                    };

                    // The whole template is rewritten as JSON under the same raft id. Fields not
                    // set above are not carried over from the loaded template.
                    RaftItems.WriteItem(this.ReleaseTemplateId, Newtonsoft.Json.JsonConvert.SerializeObject(newReleaseTemplate));

                    // Runs only after the write returns, so the overview page is reached with the
                    // new template already stored.
                    this.RedirectAndCompleteRequest(ReleaseTemplatesOverviewPage.BuildUrl(this.ApplicationId));
                }
            );

            // An empty or null configured default name falls back to "Default".
            var defaultTemplateName = AH.CoalesceString(Applications.ApplicationConfiguration.TryCreate(this.ApplicationId)?.DefaultReleaseTemplateName, "Default");

            // The info box shows only when the template's name matches the default name ignoring
            // case, so "default" matches "Default". The inline script hides or shows the
            // deployables picker whenever the select changes, based on whether SpecificVersions is
            // chosen. The trailing .change() fires once on page load, so the picker's first
            // visibility matches the saved option.
            this.MainContent.Add(
                new BuildMasterBanner(this.ApplicationId, this.Title)
                {
                    { "Release Templates", ReleaseTemplatesOverviewPage.BuildUrl(this.ApplicationId) }
                },
                new ContentContainer(
                    new InfoBox(
                        "This is the ",
                        new B(defaultTemplateName),
                        " release template. Editing it will change the default settings for all active and new releases ",
                        $"and renaming it to something other than \"{defaultTemplateName}\" will mean you will have to explicitly select a template."
                    )
                    {
                        Visible = string.Equals(template?.Name, defaultTemplateName, StringComparison.OrdinalIgnoreCase)
                    },
                    new EditReleaseTemplateTabs(EditReleaseTemplateTabs.SelectedTab.Visual, this.ReleaseTemplateId, this.ApplicationId),
                    new SlimFormField((LiteralHtml)"Template name:", template.Name),
                    new SlimFormField((LiteralHtml)"Pipeline:", ddlPipeline),
                    new SlimFormField(
                        (LiteralHtml)"Default deployables:",
                        new Div(ddlDefaultDeployables),
                        new Div(ctlReleaseDeployables),
                        new RenderJQueryDocReadyDelegator(
                            w => w.Write(
                                $"$('#{ddlDefaultDeployables.ID}').change(function() {{" +
                                    $"var showReleaseDeployables = $(this).val() == '{Applications.DefaultDeployableOption.SpecificVersions}';" +
                                    $"$('.{ctlReleaseDeployables.Class}').toggle(showReleaseDeployables);" +
                                $"}}).change();"
                            )
                        )
                    ),
                     new SlimFormField((LiteralHtml)"Release variables:", ctlReleaseVariables),
                     new SlimFormField((LiteralHtml)"Build variables:", ctlBuildVariables),
                     new SlimFormField((LiteralHtml)"Deployment variables:", ctlDeploymentVariables),
                    new ActionButtonContainer(btnSave)
                )
            );
        }

    }
    /// <summary>
    /// Tab strip shared by the visual and JSON editor pages, marking which one is current.
    /// </summary>
    internal sealed class EditReleaseTemplateTabs : SimpleVirtualCompositeControl
    {
        /// <summary>
        /// Chooses which of the two tabs is drawn as selected; each editor page passes its own
        /// value.
        /// </summary>
        public enum SelectedTab
        {
            Visual,
            Json
        }

        /// <summary>
        /// Both tabs are built from the same template and application ids, so switching editors
        /// keeps the user on the same template.
        /// </summary>
        public EditReleaseTemplateTabs(SelectedTab selectedTab, RaftItemId releaseTemplateId, ApplicationId applicationId)
        {
            this.Controls.Add(
                new UnderlinedTabs(
                    new Tab(new A(EditReleaseTemplatePage.BuildUrl(applicationId, releaseTemplateId), "Visual Editor"), selectedTab == SelectedTab.Visual),
                    new Tab(new A(EditReleaseTemplateJsonPage.BuildUrl(applicationId, releaseTemplateId), "JSON Editor"), selectedTab == SelectedTab.Json)
                )
            );
        }

        /// <summary>
        /// Formatting is turned off only while the tabs render, then restored, so the writer keeps
        /// its setting for the rest of the page.
        /// </summary>
        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            bool wasDisable = writer.DisableFormatting;
            writer.DisableFormatting = true;
            base.WriteHtml(writer);
            writer.DisableFormatting = wasDisable;
        }
    }
}
