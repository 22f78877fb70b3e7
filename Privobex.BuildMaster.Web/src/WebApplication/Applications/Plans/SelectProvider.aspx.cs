/*
 * Lets the user choose the provider that a provider-based action will use, before its edit page
 * opens. CreateChildControls takes the action type from the actionType query value for a new
 * action, or from the stored configuration of an existing one. It then gets the provider type from
 * the generic argument of ProviderBasedAction<>. Actions that are not provider-based go straight
 * to EditAction.aspx, issue-tracking actions use the application's configured provider, and other
 * types get a pick list of providers, or a warning when none exist. GetEditActionUrl builds each
 * item's target, with different parameters for new and existing actions.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Filters;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Plans
{
    [Tag("deployment-plans")]
    [Tag("actions")]
    internal sealed class SelectProvider : LegacyPopUpPageBase
    {
        /// <summary>
        /// Set only in CreateChildControls and read later by GetEditActionUrl, so the URL builder
        /// depends on that method having run first.
        /// </summary>
        private Type actionType;

        public SelectProvider()
        {
            this.Title = "Select Provider";
        }

        int PlanActionGroupId
        {
            // This property and the two below read the query string on every access instead of
            // caching the value.
            get { return this.parseQueryStringId("planActionGroupId", true); }
        }
        int? ActionSequence
        {
            get
            {
                return Util.Int.ParseN(this.Request.QueryString["actionSeq"]);
            }
        }
        int? ServerId
        {
            get
            {
                return Util.Int.ParseN(this.Request.QueryString["serverId"]);
            }
        }

        protected override void CreateChildControls()
        {
            InfoBox ctlProviderNotFound = new InfoBox() { Visible = false, BoxType = InfoBox.InfoBoxTypes.Warning };

            DataRow drAction = null;
            // The first PlanActionGroups_Extended row supplies the plan id here and the
            // application id for database providers below; an empty result would make Rows[0]
            // throw.
            DataSet lookups = StoredProcs.Plans_GetPlanActionGroup(PlanActionGroupId).ExecuteDataSet("PlanActionGroups_Extended", "PlanActions_Extended");
            int planId = (int)lookups.Tables["PlanActionGroups_Extended"].Rows[0]["Plan_Id"];

            // An actionType query value takes precedence over actionSeq. Type.GetType returns null
            // when it cannot resolve the name it is given.
            if (!string.IsNullOrEmpty(this.Request.QueryString["actionType"]))
            {
                this.actionType = Type.GetType(this.Request.QueryString["actionType"]);
            }
            else if (this.ActionSequence != null)
            {
                drAction = StoredProcs.Plans_GetAction(planId, this.ActionSequence).ExecuteDataRow();
                if (drAction == null)
                    throw new InvalidOperationException("The action does not exist.");

                // The stored Action_Configuration XML is deserialized here only to learn the
                // concrete action type.
                this.actionType = Util.Persistence.DeserializeFromPersistedObjectXml(((string)drAction["Action_Configuration"])).GetType();
            }

            // An action deriving from ProviderBasedAction<TProvider> yields TProvider here; an
            // empty array means the action takes no provider.
            var closedArguments = this.actionType.GetGenericArgumentsFromAncestor(typeof(ProviderBasedAction<>));

            if (closedArguments.Length == 0)
            {
                // Passes the whole original query string through, so EditAction.aspx receives the
                // same ids.
                this.Response.Redirect(@"EditAction.aspx" + this.Request.Url.Query);
                return;
            }

            var ptType = Util.Providers.GetProviderTypeCode(closedArguments[0]);

            if (ptType == ProviderTypes.IssueTracking)
            {
                // Issue tracking offers no choice, because the application's own provider is used.
                // A null column is coalesced to 0, and 0 skips the lookup, so both an unset
                // provider and an unknown one lead to the warning branch.
                int issueTrackingProviderId = (int)Util.Coalesce(ApplicationContext.ApplicationRow["IssueTracking_Provider_Id"], 0);
                DataRow itProvider = issueTrackingProviderId == 0 ? null : StoredProcs.Providers_GetProvider(issueTrackingProviderId).ExecuteDataRow();
                if (itProvider == null)
                {
                    this.Title = "Add New Action";
                    ctlProviderNotFound.Visible = true;
                    ctlProviderNotFound.Controls.Add(
                        new LiteralControl("In order to use this action, an issue tracking provider must first be configured with this application. This may be configured via the "),
                        new HyperLink()
                        {
                            Target = "_top",
                            NavigateUrl = Pages.Applications.EditIssueTrackerPage.BuildUrl(this.ApplicationId),
                            Text = "Issue Tracker page"
                        },
                        new LiteralControl(" under \"Settings\" in the main navigation menu."
                        ));

                    this.MainContent.Add(ctlProviderNotFound);
                    return;
                }
                else
                {
                    this.Response.Redirect(this.GetEditActionUrl(itProvider));
                    return;
                }
            }

            // Database actions list the database providers tied to this plan's application; every
            // other type lists all providers with its type code.
            DataTable dtAvailableProviders =
                ptType == ProviderTypes.Database ?
                StoredProcs.DatabaseChangeScripts_GetDatabaseProviders(
                    (int)lookups.Tables["PlanActionGroups_Extended"].Rows[0]["Application_Id"])
                .ExecuteDataTable() :
                StoredProcs.Providers_GetProviders(Util.Providers.GetProviderTypeCode(closedArguments[0])).ExecuteDataTable();

            // With no providers the warning becomes visible, but the heading and an empty pick
            // list are still added below. Only source control and database types get an
            // explanatory message; for other types the warning box is shown with no text.
            if (dtAvailableProviders.Rows.Count == 0)
            {
                ctlProviderNotFound.Visible = true;
                if (ptType == ProviderTypes.SourceControl)
                    ctlProviderNotFound.Controls.Add(
                        new LiteralControl("In order to use this action, a source control provider must first be configured. This may be added via the "),
                        new HyperLink()
                        {
                            Target = "_top",
                            NavigateUrl = Pages.Administration.Providers.ProviderOverviewPage.BuildUrl(ProviderTypes.SourceControl),
                            Text = "Source Control Providers"
                        },
                        new LiteralControl(" link in the \"Administration\" section."
                        ));
                else if (ptType == ProviderTypes.Database)
                    ctlProviderNotFound.Controls.Add(
                        new LiteralControl("In order to use this action, a Database Connection must be configured for this environment. This may be added via the "),
                        new HyperLink()
                        {
                            Target = "_top",
                            NavigateUrl = Pages.Databases.DatabasesOverviewPage.BuildUrl(this.ApplicationId),
                            Text = "Database Connections"
                        },
                        new LiteralControl(" link under the \"Configuration and Databases\" menu."
                        ));
            }

            // The action type must carry ActionPropertiesAttribute, because its display name goes
            // into the heading after HTML encoding.
            var attribute = Util.Reflection.GetCustomAttribute<ActionPropertiesAttribute>(this.actionType);
            if (attribute == null)
                throw new InvalidOperationException(string.Format("{0} does not have an ActionPropertiesAttribute", this.actionType.Name));

            string description = string.Format(
                "Which provider should the \"{0}\" action use?",
                HttpUtility.HtmlEncode(attribute.Name)
            );

            // The warning box is always added, but stays hidden unless a case above made it
            // visible. Each pick-list item links to the edit page through GetEditActionUrl.
            this.MainContent.Add(
                new PageHeading
                {
                    Title = this.Title,
                    Description = description
                },
                ctlProviderNotFound,
                new ItemPickList<DataRow>
                {
                    GetItemTitle = dr => dr["Provider_Name"].ToString(),
                    GetItemDescription = dr => dr["Provider_Description"].ToString(),
                    GetItemNavigateUrl = dr => this.GetEditActionUrl(dr),
                    ItemCollectionSource = dtAvailableProviders.Rows.Cast<DataRow>()
                }
            );
        }

        /// <summary>
        /// Existing actions (actionSeq present) are addressed by sequence and ignore any serverId
        /// query value, while new actions are addressed by type and prefer serverId. The server
        /// otherwise falls back to the row's ExecuteOn_Server_Id, and to 1 when that column is
        /// DBNull, since the as int? cast yields null. For example, with no serverId, DBNull gives
        /// 1 and a stored 4 gives 4.
        /// </summary>
        private string GetEditActionUrl(DataRow dr)
        {
            if (this.ActionSequence != null)
            {
                return Pages.Applications.Plans.EditActionModalPage.BuildUrl(
                    this.ApplicationId,
                    this.PlanActionGroupId,
                    (int)this.ActionSequence,
                    (int)dr["Provider_Id"],
                    (int)(dr["ExecuteOn_Server_Id"] as int? ?? 1)
);
            }

            return Pages.Applications.Plans.EditActionModalPage.BuildUrl(
                this.ApplicationId,
                this.PlanActionGroupId,
                this.actionType,
                (int)dr["Provider_Id"],
                this.ServerId ?? (int)(dr["ExecuteOn_Server_Id"] as int? ?? 1)
            );
        }

        protected override ResourceVersion TargetClientScriptVersion
        {
            get { return PrivobexLibCR.Versions.jq161; }
        }

        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new[] { SecuredTask.ManagePlans };
            }
        }
    }
}
