/*
 * Hosts the browser-side editor for global deployment plans. Pre-render adds the editor script.
 * CreateChildControls checks the user's rights and loads the editor's HTML from an embedded
 * resource. It then emits a document-ready call to BmGlobalDeploymentPlanEditor, passing a JSON
 * configuration of AJAX data URLs, page URLs for adding actions and copying groups, and flags
 * derived from the user's rights.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Web.UI;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Plans;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using static Privobex.PrivobexLib.Util;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.DeploymentPlans
{
    internal sealed class DeploymentPlanEditor : Control
    {
        public int? ApplicationId { get; set; }
        public int? DeploymentPlanId { get; set; }

        protected override void OnPreRender(EventArgs e)
        {
            // The script is only included for a visible control; the global or application variant
            // is picked by whether ApplicationId is set.
            if (this.Visible)
            {
                this.IncludeClientResourceInPage(
                    this.ApplicationId == null
                    ? WebResources.buildmaster.deploymentplans.deploymentplans_global_js
                    : WebResources.buildmaster.deploymentplans.deploymentplans_applications_js
                );
            }

            base.OnPreRender(e);
        }

        protected override void CreateChildControls()
        {
            if (this.ApplicationId != null)
            {
                throw new NotImplementedException();
            }

            // Edit rights alone are enough to open the editor; without them the user needs
            // DeploymentPlans_ViewLogs, otherwise a SecurityException is thrown. A view-only user
            // gets editable set to false in the script configuration.
            bool canEdit = WebUserContext.CanPerformTask(BuildMasterSecuredTask.DeploymentPlans_Edit);
            if (!canEdit)
            {
                if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.DeploymentPlans_ViewLogs))
                    throw new SecurityException();
            }

            LiteralControl planHtml;
            // The resource name is the class's namespace plus ".DeploymentPlans.Global.html", so
            // moving the class or renaming the file breaks it; a missing resource yields a null
            // stream, which StreamReader rejects with ArgumentNullException.
            using (var stream = typeof(DeploymentPlanEditor).Assembly.GetManifestResourceStream(typeof(DeploymentPlanEditor).Namespace + ".DeploymentPlans.Global.html"))
            using (var reader = new StreamReader(stream))
            {
                planHtml = new LiteralControl(reader.ReadToEnd());
            }

            var outerContainer = new Div(planHtml)
            {
                ID = "ctlOuterPlanContainer"
            };

            // The document-ready delegator delays the script call until the page, including the
            // embedded HTML inside ctlOuterPlanContainer, has loaded.
            this.Controls.Add(
                outerContainer,
                new RenderJQueryDocReadyDelegator(w =>
                {
                    w.Write("BmGlobalDeploymentPlanEditor(");
                    // The property names of this anonymous object are what the script reads, so
                    // renaming one breaks the client. Each Func cast picks the exact AjaxMethods
                    // signature whose data URL is generated.
                    JavaScript.WriteJson(
                        w,
                        new
                        {
                            id = this.DeploymentPlanId,
                            isGlobal = true,
                            loadPlanDataUrl = DynamicHttpHandling.GetJavascriptDataUrl((Func<int?, int?, int?, object>)AjaxMethods.GetPlan),
                            resequenceActionUrl = DynamicHttpHandling.GetJavascriptDataUrl((Func<int, int, int, int, bool, object>)AjaxMethods.ResequenceAction),
                            resequenceActionGroupUrl = DynamicHttpHandling.GetJavascriptDataUrl((Func<int, int, bool, bool, object>)AjaxMethods.ResequenceActionGroup),
                            createActionGroup = DynamicHttpHandling.GetJavascriptDataUrl((Func<int?, int?, int?, object>)AjaxMethods.CreateActionGroup),
                            addActionTypes = new[] { new { text = "Add Action", url = HttpArgumentProvider.BuildUrl<ActionSearchPage>() } }
                                .Concat(ScriptActions.GetAllScriptActions().Select(a => new { text = a.Action.Name, url = HttpArgumentProvider.BuildUrl<AddScriptActionPage>(AddScriptActionPage.Arg("ScriptTypeCode", a.ScriptTypeCode)) })),
                            groupActions = new[] { new { text = "Copy to...", url = HttpArgumentProvider.BuildUrl<CopyActionGroupPage>() } },
                            editable = canEdit,
                            logsViewable = WebUserContext.CanPerformTask(BuildMasterSecuredTask.DeploymentPlans_ViewLogs)
                        }
                    );
                    w.Write(");"); // BmGlobalDeploymentPlanEditor()
                })
            );
        }
    }
}
