/*
 * An abstract pop-up page that takes an existing action group and passes it, with an optional
 * deployable, to a subclass's CreateActionGroup. When autoCreate is set, it calls
 * CreateActionGroup at once with planActionGroupId and deployableId from the query string and
 * builds no form. Otherwise it builds a form with dropdowns for the deployable, the application,
 * the environment and the action group. The last two start hidden and hold only a placeholder. An
 * inline script resource receives the URLs of two static delegate handlers, GetEnvironments and
 * GetActionGroups, which write JSON lists. The environment name shown on the form is loaded in
 * PreInit, before any child controls exist.
 */
namespace Privobex.BuildMaster.Web.WebApplication.Applications.Plans
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Security;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using Privobex.BuildMaster.Data;
    using static Privobex.BuildMaster.Data.Domains;
    using Privobex.BuildMaster.Data.StoredProcedures;
    using Privobex.BuildMaster.Web.Controls;
    using Privobex.BuildMaster.Web.HttpHandlers;
    using Privobex.BuildMaster.Web.Security;
    using Privobex.Web.Controls;
    using Privobex.Web.Controls.ButtonLinks;
    using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans;
    using Privobex.Web.ClientResources;
    using Privobex.Web.Handlers;

    /// <summary>
    /// Creates a new copy or link to an existing action group.
    /// </summary>
    [Tag("deployment-plans"), Tag("actions")]
    public abstract class CreateLinkCopyPlan : LegacyPopUpPageBase
    {
        /// <summary>
        /// Set in PreInit and only read later, when CreateChildControls builds the read-only
        /// Environment field.
        /// </summary>
        private string environmentName;

        protected CreateLinkCopyPlan()
        {
            this.PreInit += (s, e) =>
                {
                    // Runs before CreateChildControls, so environmentId must already be a valid
                    // integer in the query string; int.Parse in EnvironmentId throws if it is
                    // missing or not numeric.
                    this.environmentName = (string)StoredProcs.Environments_GetEnvironment(this.EnvironmentId).ExecuteDataRow()["Environment_Name"];
                };
        }

        protected bool AutoCreate
        {
            // The comparison ignores case, so "y" and "Y" both trigger auto-create; an absent or
            // different value shows the form.
            get { return string.Equals(Request.QueryString["autoCreate"], "y", StringComparison.OrdinalIgnoreCase); }
        }
        protected override int EnvironmentId
        {
            get { return int.Parse(this.Context.Request.QueryString["environmentId"]); }
        }
        protected override ResourceVersion TargetClientScriptVersion
        {
            get { return PrivobexLibCR.Versions.jq161; }
        }
        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                // The base class is told this page edits plan structure.
                return new[] { SecuredTask.EditPlanStructure };
            }
        }

        /// <summary>
        /// Subclasses supply the heading text, the verb used in the button label, and the actual
        /// creation step. For example, Verb "Copy" gives a button reading "Copy Action Group".
        /// </summary>
        protected abstract string Description { get; }
        protected abstract string Verb { get; }
        protected abstract void CreateActionGroup(int sourcePlanActionGroupId, int? deployableId);

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            if (this.AutoCreate)
            {
                // planActionGroupId is required. A deployableId of 0 is turned into null before
                // the call.
                this.CreateActionGroup(this.parseQueryStringId("planActionGroupId", true), Util.NullIf(this.parseQueryStringId("deployableId", false), 0));
            }
            else
            {
                var ddlDeployable = new DropDownList
                {
                    ID = "ddlDeployable"
                };
                var appStoredProc = StoredProcs.Applications_GetApplication(ApplicationContext.ApplicationId);

                // The application's own deployables come first, then imported ones labelled like
                // "Web (from Shared)", then the "all" entry last.
                foreach (DataRow r in appStoredProc.ExecuteDataSet(new[] { "Applications_Extended", "Deployables_Extended" }).Tables["Deployables_Extended"].Rows)
                    ddlDeployable.Items.Add(new ListItem((string)r["Deployable_Name"], r["Deployable_Id"].ToString()));

                foreach (DataRow r in StoredProcs.Applications_GetImportedDeployables(ApplicationContext.ApplicationId).ExecuteDataTable().Rows)
                    ddlDeployable.Items.Add(new ListItem(string.Format("{0} (from {1})", r["Deployable_Name"], r["ImportedFrom_Application_Name"]), r["Deployable_Id"].ToString()));

                // The non-numeric value "all" stands for every deployable rather than one id.
                ddlDeployable.Items.Add(new ListItem("(all deployables)", "all"));
                int iDeployable = 0;
                // Only an integer deployableId preselects an item; otherwise the first deployable
                // stays selected.
                if (int.TryParse(this.Request.QueryString["deployableId"], out iDeployable))
                    ddlDeployable.SelectedValue = iDeployable.ToString();

                var ddlApplications = new DropDownList
                {
                    ID = "ddlApplications"
                };

                var ddlEnvironment = new DropDownList
                {
                    ID = "ddlEnvironment"
                };

                var ddlActionGroup = new DropDownList
                {
                    ID = "ddlActionGroup"
                };

                Control createGroupButton = null;

                // Each of the three source dropdowns has a "0" placeholder item, so "0" means
                // nothing is chosen yet.
                ddlApplications.Items.Add(new ListItem("(select application)", "0"));
                var appTable = StoredProcs.Applications_GetApplications(null).ExecuteDataTable();
                foreach (DataRow appRow in appTable.Rows)
                    ddlApplications.Items.Add(new ListItem((string)appRow["Application_Name"], appRow["Application_Id"].ToString()));

                ddlEnvironment.Style[HtmlTextWriterStyle.MarginLeft] = "10px";
                ddlEnvironment.Items.Add(new ListItem("(select environment)", "0"));
                // The environment and action group lists are hidden, and this page adds nothing to
                // them beyond the placeholder.
                ddlEnvironment.Style[HtmlTextWriterStyle.Display] = "none";

                ddlActionGroup.Style[HtmlTextWriterStyle.MarginLeft] = "20px";
                ddlActionGroup.Items.Add(new ListItem("(select action group)", "0"));
                ddlActionGroup.Style[HtmlTextWriterStyle.Display] = "none";

                // This is a plain HTML input of type button, not a server Button. It posts nothing
                // back by itself, and no server-side Click handler is attached.
                createGroupButton = new HtmlGenericControl("input") { ID = "ctlCreateGroup" };
                ((HtmlGenericControl)createGroupButton).Attributes.Add("class", "button");
                ((HtmlGenericControl)createGroupButton).Attributes.Add("type", "button");
                ((HtmlGenericControl)createGroupButton).Attributes.Add("value", this.Verb + " Action Group");

                // Controls render in this order: heading, environment name, deployable (hidden
                // unless the application has more than one deployable), source picker, buttons,
                // then the script with its URL replacements.
                this.MainContent.Add(
                    new PageHeading() { Description = this.Description },
                    new FormFieldGroup(
                        "Environment",
                        "The environment associated with this action group.",
                        false,
                        new StandardFormField(string.Empty, new HtmlEncodedLiteral(this.environmentName))
                    ),
                    new FormFieldGroup(
                        "Deployable",
                        "Select the deployable that this Action Group is associated with.",
                        false,
                        new StandardFormField(
                            "Execute for Deployable:",
                            ddlDeployable
                        )
                    )
                    {
                        Visible = WUtil.Applications.HasMoreThan1Deployable(this.ApplicationId)
                    },
                    new FormFieldGroup(
                        "Original Action Group",
                        "Select the Application, Environment, and finally the source Action Group.",
                        true,
                        new StandardFormField("", ddlApplications),
                        new StandardFormField("", ddlEnvironment),
                        new StandardFormField("", ddlActionGroup)
                    ),
                    new ActionButtonContainer(
                        createGroupButton,
                        new CloseModalButtonLink()
                    ),
                    new InlineScriptResource()
                    {
                        ResourceName = "Privobex.BuildMaster.Web.WebApplication.Applications.Plans.CreateLinkCopyPlan.js",
                        Replacements = new
                        {
                            getEnvironmentsUrl = this.ResolveUrl(DelegateHandler.Create(new DelegateHandler.ProcessRequestHandler(GetEnvironments))),
                            getActionGroupsUrl = this.ResolveUrl(DelegateHandler.Create(new DelegateHandler.ProcessRequestHandler(GetActionGroups))),
                            currentUrl = this.Request.Url.PathAndQuery
                        }
                    }
                );
            }
        }

        /// <summary>
        /// Returns {environments:[{id,name}]} for one application. An applicationId of 0 is
        /// rejected, and the caller must have view access to that application.
        /// </summary>
        [WriteExceptionsAsText]
        private static void GetEnvironments(HttpContext context)
        {
            int applicationId = Util.Int.ParseZ(context.Request.QueryString["applicationId"]);
            if (applicationId == 0)
                throw new ArgumentException("Invalid application ID");

            // The permission check runs on every request. These handlers are static and reached by
            // URL, so they get no protection from the page's TasksPerformed.
            if (!WebUserContext.Current.IsAuthorizedForTaskInApp(SecuredTask.ApplicationViewAccess, applicationId))
                throw new SecurityException();

            var resultData = new
            {
                environments = StoredProcs.Environments_GetEnvironments(applicationId)
                    .ExecuteDataTable()
                    .Rows
                    .Cast<DataRow>()
                    .Select(r => new { id = (int)r["Environment_Id"], name = r["Environment_Name"].ToString() })
                    .ToArray()
            };

            // The JSON is sent with a text/plain content type and flushed immediately.
            context.Response.ContentType = "text/plain";
            Util.JavaScript.WriteJson(context.Response.Output, resultData);
            context.Response.Flush();
        }

        /// <summary>
        /// Needs both a nonzero applicationId and a nonzero environmentId, plus
        /// DeploymentPlanAccess for that pair. It returns {actionGroups:[{id,name}]}. An unnamed
        /// group is given a label from its sequence; for example, sequence 3 becomes "(untitled:
        /// seq #3)".
        /// </summary>
        [WriteExceptionsAsText]
        private static void GetActionGroups(HttpContext context)
        {
            int applicationId = Util.Int.ParseZ(context.Request.QueryString["applicationId"]);
            if (applicationId == 0)
                throw new ArgumentException("Invalid application ID");

            int environmentId = Util.Int.ParseZ(context.Request.QueryString["environmentId"]);
            if (environmentId == 0)
                throw new ArgumentException("Invalid environment ID");

            if (!WebUserContext.Current.IsAuthorizedForTask(SecuredTask.DeploymentPlanAccess, applicationId, environmentId))
                throw new SecurityException();

            var resultData = new
            {
                actionGroups = GetSourcePlans(applicationId, environmentId)
                    .Select(r => new
                    {
                        id = (int)r["PlanActionGroup_Id"],
                        name = Util.CoalesceStr(r["ActionGroup_Name"], "(untitled: seq #" + r["PlanActionGroup_Sequence"] + ")")
                    })
                    .ToArray()
            };

            context.Response.ContentType = "text/plain";
            Util.JavaScript.WriteJson(context.Response.Output, resultData);
            context.Response.Flush();
        }

        /// <summary>
        /// Filters duplicate rows by PlanActionGroup_Id and keeps the first row for each id in
        /// result order; for example, ids 5, 7, 5 yield 5, 7. The SortedList serves only as a set,
        /// and its bool values are unused.
        /// </summary>
        private static IEnumerable<DataRow> GetSourcePlans(int applicationId, int environmentId)
        {
            var addedPlans = new SortedList<int, bool>();
            // This is a lazy iterator, so the query runs only when the caller enumerates it, here
            // at ToArray.
            var plans = StoredProcs.Plans_GetPlansInApplications(applicationId, environmentId, null).ExecuteDataTable();
            foreach (DataRow plan in plans.Rows)
            {
                if (!addedPlans.ContainsKey((int)plan["PlanActionGroup_Id"]))
                {
                    addedPlans.Add((int)plan["PlanActionGroup_Id"], true);
                    yield return plan;
                }
            }
        }
    }
}
