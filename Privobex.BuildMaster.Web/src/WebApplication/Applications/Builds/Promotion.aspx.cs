/*
 * Renders the details page for one build's promotion to one environment, chosen by the
 * releaseNumber, buildNumber and environmentId query-string values. The Load handler loads the
 * environment, build and promotion rows once, fills the details table, and then builds the
 * requirement, approval, execution, release-notes and recipe sections from further
 * stored-procedure queries. Whether a promotion row exists decides much of the page: without one
 * it shows pending requirements and allows approval deletion, and with one it shows status,
 * variables, override and re-execute controls. The override button posts back to a handler that
 * completes the promotion and redirects to the same URL.
 */
#pragma warning disable 1591

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Builds
{
    using System;
    using System.Linq;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using Privobex.BuildMaster.Data;
    using Privobex.BuildMaster.Extensibility.PromotionRequirements;
    using Privobex.BuildMaster.Extensibility.Recipes;
    using Privobex.BuildMaster.Web;
    using Privobex.BuildMaster.Web.Controls;
    using Privobex.BuildMaster.Web.HttpHandlers;
    using Privobex.BuildMaster.Web.Security;
    using Privobex.Web.Controls;
    using Privobex.Web.Controls.ButtonLinks;
    using Privobex.Extensibility.PromotionRequirements;
    using RenderDelegator = Privobex.BuildMaster.Web.Controls.RenderDelegator;
    using RenderJQueryDocReadyDelegator = Privobex.BuildMaster.Web.Controls.RenderJQueryDocReadyDelegator;

    [Tag("promotions")]
    public partial class Promotion : HereticalPageBase
    {
        /// <summary>
        /// Read from the query string on every access, so this is null when the parameter is
        /// absent.
        /// </summary>
        private string ReleaseNumber => this.Request.QueryString["releaseNumber"];
        private string BuildNumber => this.Request.QueryString["buildNumber"];
        /// <summary>
        /// Filled by Promotion_Load and read by the rest of that handler; build and promotion below
        /// follow the same pattern.
        /// </summary>
        private DataRow environment;
        private DataRow build;
        /// <summary>
        /// Null when the build has not yet been promoted to this environment; many visibility
        /// checks below branch on this.
        /// </summary>
        private DataRow promotion;
        /// <summary>
        /// Parsed on each access; int.Parse throws when environmentId is missing or not numeric, so
        /// the page cannot load without it.
        /// </summary>
        protected override int EnvironmentId => int.Parse(this.Request.QueryString["environmentId"]);

        public Promotion()
        {
            // Subscribing in the constructor means the whole page is built on every request,
            // postbacks included, before the override click handler runs.
            this.Load += this.Promotion_Load;
        }

        private void Promotion_Load(object sender, EventArgs e)
        {
            // Switches on jqModal inclusion for this page, which the modal re-execute links and
            // the jqmframe approve button below rely on.
            CUtil.GetJQuery(this).IncludejqModal = true;

            // All three rows are queried before any null check; only a missing environment or
            // build is treated as an error, because a missing promotion is a normal state.
            this.environment = StoredProcs.Environments_GetEnvironment(this.EnvironmentId).ExecuteDataRow();
            this.build = StoredProcs.Builds_GetBuild((int?)this.ApplicationId, this.ReleaseNumber, this.BuildNumber).ExecuteDataRow();
            this.promotion = StoredProcs.Builds_GetPromotion((int?)this.ApplicationId, this.ReleaseNumber, this.BuildNumber, this.EnvironmentId).ExecuteDataRow();

            if (this.environment == null)
                throw new InvalidOperationException("Environment not found");

            if (this.build == null)
                throw new InvalidOperationException("Build not found");

            // Title example: application "Web", release "1.2", build "7", environment "Prod" gives
            // "Web 1.2 Build 7: Prod".
            this.Title = string.Format("{0} {1} Build {2}: {3}", this.build["Application_Name"], this.build["Release_Number"], this.build["Build_Number"], this.environment["Environment_Name"].ToString());
            // Details-table rows are addressed by index, so rows 1 through 4 with at least two
            // cells each must already exist in the markup.
            CUtil.Add(tblPromotionDetails.Rows[1].Cells[1], new HtmlEncodedLiteral(this.environment["Environment_Name"].ToString()));

            if (this.promotion == null)
            {
                // Without a promotion the status, date and promoted-by rows get placeholders, and
                // the Release, Build and Variables rows are never added.
                CUtil.Add(tblPromotionDetails.Rows[2].Cells[1], new StatusImg { Status = StatusType.NotApplicable }, new LiteralControl(" <em>Not yet promoted</em>"));
                CUtil.Add(tblPromotionDetails.Rows[3].Cells[1], new LiteralControl("N/A"));
                CUtil.Add(tblPromotionDetails.Rows[4].Cells[1], new LiteralControl("N/A"));

            }
            else
            {
                var promotionStatus = promotion["PromotionStatus_Name"].ToString();
                // The arguments after the status name pair each status with an icon type, with
                // NotApplicable as the trailing value; for example "Executing" gives the Loading
                // icon. The override note appears only when StatusOverridden_Date is not DBNull.
                CUtil.Add(tblPromotionDetails.Rows[2].Cells[1],
                    new StatusImg { Status = Util.Decode<StatusType, string>(promotion["PromotionStatus_Name"].ToString(), "AwaitingExecution", StatusType.Pending, "Completed", StatusType.Success, "Executing", StatusType.Loading, "Failed", StatusType.Failed, StatusType.NotApplicable) },
                    new LiteralControl(" " + promotionStatus),
                    new LiteralControl
                    {
                        Visible = !Convert.IsDBNull(this.promotion["StatusOverridden_Date"]),
                        Text = "<br />" + HttpUtility.HtmlEncode(string.Format("Status overridden by {0} on {1} ({2})",
                              this.promotion["StatusOverriddenBy_User_Name"],
                              WUtil.FormatUtcDateTime(this.promotion["StatusOverridden_Date"] as DateTime?),
                              this.promotion["StatusOverriddenReason_Text"]))
                    }
                );

                // The `as DateTime?` cast yields null when Promoted_Date is DBNull, so no cast
                // exception is raised here.
                CUtil.Add(tblPromotionDetails.Rows[3].Cells[1], new LiteralControl(WUtil.FormatUtcDateTime(this.promotion["Promoted_Date"] as DateTime?)));
                CUtil.Add(tblPromotionDetails.Rows[4].Cells[1],
                    new HtmlEncodedLiteral(this.promotion["PromotedBy_Name"].ToString()),
                    new LiteralControl
                    {
                        Visible = "Y".Equals(this.promotion["Forced_Indicator"]),
                        Text = " (forced)"
                    },
                    new LiteralControl
                    {
                        Visible = !string.IsNullOrEmpty(this.promotion["Comments_Text"].ToString()),
                        Text = "<br />" + HttpUtility.HtmlEncode(this.promotion["Comments_Text"].ToString())
                    }
                );

                // Variables are looked up with the promotion row's own environment, application,
                // release and build values rather than the query-string ones.
                var variables = StoredProcs.Variables_GetVariableDefinitions(
                    (int)this.promotion["Environment_Id"],
                    null,
                    null,
                    (int)this.promotion["Application_Id"],
                    null,
                    (string)this.promotion["Release_Number"],
                    (string)this.promotion["Build_Number"],
                    null
                ).Execute();

                if (variables.Any())
                {
                    // AddRow appends the Variables row at the end of the table, and each later
                    // AddContents call adds "name = value" plus a line break to that row; the row
                    // is skipped entirely when no variables come back.
                    this.tblPromotionDetails.AddRow().AddCell("Variables").AddCell("");
                    foreach (var v in variables)
                    {
                        this.tblPromotionDetails.AddContents(
                            new HtmlEncodedLiteral(string.Format("{0} = {1}", v.Variable_Name, v.Value_Text)),
                            new LiteralControl("<br />")
                        );
                    }
                }

                // Inserting at index 3 happens only after rows 3 and 4 were filled, so the date
                // and promoted-by rows shift down to 5 and 6; doing the insertions first would put
                // that content into the new Release and Build rows.
                this.tblPromotionDetails.Rows.AddAt(3,
                    new TableRow
                    {
                        Cells =
                        {
                            new TableCell { Controls = { new LiteralControl("Release") } },
                            new TableCell { Controls = { new SecuredLink
                            {
                                Text = promotion["Release_Number"].ToString(),
                                NavigateUrl = WUtil.RoutedUrl<Releases.Release>("releaseNumber=" + promotion["Release_Number"].ToString())
                            }}}
                        }
                    }
                );

                // Index 4 is taken after the Release row was inserted at 3, so the visible order
                // is Release, Build, Promoted date, Promoted by.
                this.tblPromotionDetails.Rows.AddAt(4,
                    new TableRow
                    {
                        Cells =
                        {
                            new TableCell { Controls = { new LiteralControl("Build") } },
                            new TableCell { Controls = { new SecuredLink
                            {
                                Text = promotion["Build_Number"].ToString(),
                                NavigateUrl = WUtil.RoutedUrl<Builds.Build>(
                                    "releaseNumber=" + promotion["Release_Number"].ToString(),
                                    "buildNumber=" + promotion["Build_Number"].ToString()
                                )
                            }}}
                        }
                    }
                );
            }

            // Holds the last execution status, not the promotion status; the `as string` cast
            // gives null when the column is DBNull or there is no promotion.
            var promotionStatusName = this.promotion == null ? null : this.promotion["Last_ExecutionStatus_Name"] as string;

                // Override is offered only for an active build whose promotion failed, or is
                // awaiting execution with no last execution or one that was canceled or failed,
                // and only to users allowed to override in this environment. For example,
                // AwaitingExecution with a last execution of "Executing" hides it.
                this.ctlOverridePromotionStatus.Visible =
                    this.promotion != null
                    && this.build["BuildStatus_Name"].Equals("Active")
                    && (this.promotion["PromotionStatus_Name"].Equals("Failed")
                        || this.promotion["PromotionStatus_Name"].Equals("AwaitingExecution") && (string.IsNullOrEmpty(promotionStatusName) || promotionStatusName == "Canceled" || promotionStatusName == "Failed")
                    )
                    && WebUserContext.Current.IsAuthorizedForTask(SecuredTask.OverridePromotionStatus, this.EnvironmentId);

                // Re-execution is hidden while the promotion is executing or its last execution is
                // still pending; a DBNull last status does not equal "Pending", so it does not
                // hide the box.
                this.ctlReExecute.Visible = this.promotion != null
                    && !this.promotion["PromotionStatus_Name"].Equals("Executing")
                    && !this.promotion["Last_ExecutionStatus_Name"].Equals("Pending")
                    && WebUserContext.Current.IsAuthorizedForTask(SecuredTask.InitiateBuildExecution, this.EnvironmentId);

                // The second sentence is dropped when there is no last execution; string.Format
                // renders the null argument as an empty string.
                this.litReExecuteDescription.Text = this.promotion == null ? null : string.Format(
                    "Re-executing the promotion will initiate a new build execution for {0}. {1}",
                    this.environment["Environment_Name"],
                    Convert.IsDBNull(promotion["Last_Execution_Id"]) ? null : string.Format("The last build execution status is {0}.", this.promotion["Last_ExecutionStatus_Name"]));

                if (this.ctlReExecute.Visible)
                {
                    // Both modal links forward the current query string, so the target pages
                    // receive the same release, build and environment values.
                    CUtil.Add(this.ctlReExecute, new ActionButtonContainer(
                        new OpenModalButtonLink
                        {
                            InnerText = "Re-execute Promotion",
                            Href = "InitiateExecution.aspx" + Request.Url.Query
                        },
                        new OpenModalButtonLink
                        {
                            InnerText = "Re-execute From Last Failed Action",
                            Href = "InitiateExecutionFromFailedAction.aspx" + Request.Url.Query
                        }
                    ));
                }

                // Requirements are listed only before a promotion exists, since they gate
                // promoting the build.
                if (this.promotion == null)
                {
                    // Requirements are fetched for the build's workflow and its
                    // Next_Environment_Id, not for the environmentId in the query string.
                    var promotionRequirements = StoredProcs.PromotionRequirements_GetPromotionRequirements(
                        
                        (int) this.build["Workflow_Id"],
                        (int) this.build["Next_Environment_Id"]
                        ).ExecuteDataTable();
                    if (promotionRequirements.Rows.Count > 0)
                    {
                        this.tblPromotionRequirements.Visible = true;

                        // The header cell spans both columns used by each requirement row, the
                        // status icon and the description.
                        tblPromotionRequirements.AddHeaderRow()
                            .AddHeaderCell(new HtmlEncodedLiteral(
                            string.Format("{0} Promotion Requirements",this.environment["Environment_Name"]
             
                        ))).ColSpanLastCell(2);


                        foreach (DataRow row in promotionRequirements.Rows)
                        {
                            string custData = row["PromotionRequirement_Configuration"].ToString();
                            // Each requirement's stored configuration XML is turned back into its
                            // requirement object, which then decides whether it is required and
                            // met for this build.
                            var pr = (PromotionRequirementBase)Util.Persistence.DeserializeFromPersistedObjectXml(custData);
                            // Current_Environment_Id becomes null through the `as int?` cast when
                            // the build has no current environment.
                            var ctx = new PromotionContext(this.ApplicationId, build["Release_Number"].ToString(), build["Build_Number"].ToString(), build["Current_Environment_Id"] as int?, (int)build["Next_Environment_Id"]);
                            // Only requirements that manage their own state get their saved state
                            // loaded; for others sm is null and this block is skipped.
                            IPromotionRequirementStateManager sm = pr as IPromotionRequirementStateManager;
                            PromotionRequirementStateBase state = null;
                            if (sm != null)
                            {
                                // The status row is matched by the requirement's sequence number
                                // within the workflow, together with the build identity and target
                                // environment taken from the context.
                                DataRow psrow = StoredProcs.PromotionRequirements_GetPromotionRequirementStatus((int?)ctx.ApplicationId, ctx.ReleaseNumber, ctx.BuildNumber, (int?)ctx.TargetEnvironmentId, (int)row["PromotionRequirement_Sequence"]).ExecuteDataRow();
                                if (psrow != null)
                                {
                                    string sdata = (string)(psrow)["PromotionRequirementState_Configuration"];
                                    // An empty state string leaves the requirement without
                                    // restored state, so IsMet is evaluated on its default state.
                                    if (!String.IsNullOrEmpty(sdata))
                                    {
                                        state = (PromotionRequirementStateBase)Util.Persistence.DeserializeFromPersistedObjectXml(sdata);
                                        if (sm != null)
                                        {
                                            sm.SetState(state);
                                        }

                                    }
                                }

                            }
                            tblPromotionRequirements.AddRow()
                                .AddCell(
                                    new RenderDelegator(w =>
                                        {
                                            // Icon choice: a requirement that is not required
                                            // shows NotApplicable, a required one that is met
                                            // shows Success, and a required unmet one shows
                                            // Pending.
                                            w.Write(new StatusImg { Status = !pr.IsRequired(ctx) ? StatusType.NotApplicable : pr.IsMet(ctx) ? StatusType.Success : StatusType.Pending }.ToString());
                                        })
                                )

                                .AddCell(
                                    new LiteralControl
                                    {
                                        Text = 
                                        string.Format("<b>{0}</b>", WUtil.HtmlEncode(row["PromotionRequirement_Name"].ToString())),
                                        Visible = !typeof(IPromotionRequirementStateManager).IsAssignableFrom(pr.GetType())
                                    },
                                    new HyperLink()
                                    {
                                        Text = 
                                        string.Format("<b>{0}</b>", WUtil.HtmlEncode(row["PromotionRequirement_Name"].ToString())),
                                        Visible = typeof(IPromotionRequirementStateManager).IsAssignableFrom(pr.GetType()),
                                        NavigateUrl = string.Format("PromotionRequirement.aspx?releaseNumber={0}&buildNumber={1}&environmentId={2}&promotionRequirementSeq={3}", this.ReleaseNumber, this.BuildNumber, this.EnvironmentId, row["PromotionRequirement_Sequence"])
                                    },
                                    new LiteralControl("<br />"),
                                    new HtmlEncodedLiteral(pr.ToString(ctx))
                                );
                        }
                    }
                }

                // The approvals table is shown whether or not a promotion exists.
                this.tblApprovalsRequired.Visible = true;
                tblApprovalsRequired.AddHeaderRow().AddHeaderCell(new HtmlEncodedLiteral(string.Format("Approvals Required for {0}", environment["Environment_Name"])));

                // Each required approval shows a count only when RequiredInGroup_Count is set; for
                // example 1 received of 2 renders " (1 of 2 received)".
                foreach (DataRow row in StoredProcs.Builds_GetPromotionRequiredApprovals((int?)this.ApplicationId, this.ReleaseNumber, this.BuildNumber, this.EnvironmentId).ExecuteDataTable().Rows)
                {
                    var approvalComplete = "Y".Equals(row["ApprovalComplete_Indicator"]);
                    this.tblApprovalsRequired.AddRow()
                        .AddCell(
                            new StatusImg { Status = approvalComplete ? StatusType.Success : StatusType.Pending },
                            new HtmlEncodedLiteral(string.Format(" {0}", row["Approval_Description"])),
                            new HtmlEncodedLiteral { Visible = !Convert.IsDBNull(row["RequiredInGroup_Count"]), Text = string.Format(" ({0} of {1} received)", row["ApprovalsReceived_Count"], row["RequiredInGroup_Count"]) }
                        );
                }

                // A count of one means only the header added above is present, so the loop
                // produced no rows and a placeholder is added.
                if (this.tblApprovalsRequired.Rows.Count == 1)
                    this.tblApprovalsRequired.AddRow().AddCell(new LiteralControl("There are no approvals required."));

                // object.Equals compares the boxed environment id with the column value, so
                // approving is offered only on the page for the build's next environment; a DBNull
                // next environment never matches.
                if (object.Equals(this.EnvironmentId, this.build["Next_Environment_Id"]))
                {
                    // The user's group names are passed as one newline-separated string.
                    var myApprovals = StoredProcs
                        .Builds_GetPromotionRequiredApprovalsByUser((int?)ApplicationContext.ApplicationId, this.ReleaseNumber, this.BuildNumber, this.EnvironmentId, WebUserContext.Current.UserInfo.UserName, string.Join("\n", WebUserContext.Current.UserInfo.Groups))
                        .ExecuteDataTable();

                    // The approve button appears when at least one row returned for this user has
                    // a null Approval_Id.
                    if (myApprovals.Select(string.Format("{0} IS NULL", "Approval_Id")).Length > 0)
                    {
                        var btnApprove = new HtmlButton()
                        {
                            ID = "btnApprove",
                        };
                        btnApprove.Attributes["class"] = "button";
                        btnApprove.InnerHtml = string.Format("Approve to {0}", HttpUtility.HtmlEncode(this.environment["Environment_Name"].ToString()));

                        // The hyperlink shares the button's encoded text and is wrapped in
                        // noscript below, so browsers without scripts still reach
                        // ApproveBuild.aspx.
                        var lnkApprove = new HyperLink()
                        {
                            NavigateUrl = string.Format("ApproveBuild.aspx?releaseNumber={0}&buildNumber={1}&environmentId={2}",
                                this.ReleaseNumber, this.BuildNumber, this.EnvironmentId),
                            Text = btnApprove.InnerHtml
                        };

                        this.tblApprovalsRequired.AddRow()
                            .AddCell(
                                btnApprove,
                                new RenderJQueryDocReadyDelegator(w =>
                                {
                                    // Emits a jQuery document-ready call that binds the button by
                                    // its ClientID to open the approval page in a modal frame; the
                                    // ID is set above so ClientID is predictable.
                                    w.Write("$('#{0}')", btnApprove.ClientID);
                                    w.Write(".jqmframe({");
                                    w.Write("href:'{0}'", lnkApprove.NavigateUrl);
                                    w.Write("})");
                                }),
                                new LiteralControl("<noscript>"),
                                lnkApprove,
                                new LiteralControl("</noscript>"));
                    }
                }

                // Each received approval shows its environment, approver, description, optional
                // comment and received date; Received_Date is cast directly to DateTime.
                foreach (DataRow row in StoredProcs.Builds_GetPromotionApprovals((int?)this.ApplicationId, this.ReleaseNumber, this.BuildNumber, this.EnvironmentId).ExecuteDataTable().Rows)
                {
                    this.tblApprovalsReceived.AddRow()
                        .AddCell(new StatusImg { Status = StatusType.Success })
                        .AddCell(new HtmlEncodedLiteral(row["Environment_Name"].ToString()))
                        .AddCell(new HtmlEncodedLiteral(row["User_Name"].ToString()))
                        .AddCell(
                            new HtmlEncodedLiteral(row["Approval_Description"].ToString()),
                            new LiteralControl { Text = "<br /><em>" + HttpUtility.HtmlEncode(row["Comments_Text"].ToString()) + "</em>", Visible = !string.IsNullOrEmpty(row["Comments_Text"].ToString()) }
                        )
                        .AddCell(
                            new HtmlEncodedLiteral(WUtil.FormatUtcDateTime((DateTime)row["Received_Date"])),
                            new ImageTextHyperLink()
                            {
                                AlternateText = "Delete Approval",
                                OnClientClick = "return confirm('Are you sure you want to delete your approval?')",
                                Visible = this.promotion == null && row["User_Name"].Equals(WebUserContext.Current.UserInfo.UserName),
                                ImageUrl = "~/Resources/Images/Icons/delete.png",
                                NavigateUrl = string.Format("{0}?approvalId={1}&returnUrl={2}",
                                    DelegateHandler.Create(WUtil.Builds.ProcessDeleteApproval),
                                    row["Approval_Id"],
                                    HttpUtility.UrlEncode(this.Request.RawUrl))
                            }
                        );
                }

                // Like the approvals check above, a single row means the loop added nothing to the
                // table.
                if (this.tblApprovalsReceived.Rows.Count == 1)
                    this.tblApprovalsReceived.AddRow().AddCell(new LiteralControl("There are no approvals for this promotion"));

                foreach (DataRow row in StoredProcs.Builds_GetExecutions((int?)this.ApplicationId, this.ReleaseNumber, this.BuildNumber, this.EnvironmentId, null).ExecuteDataTable().Rows)
                {
                    var status = row["ExecutionStatus_Name"].ToString();
                    // A successful execution with the warning flag set to "Y" is relabelled so the
                    // chain below maps it to the Warning icon.
                    if (status.Equals("Succeeded") && row["WarningLogEntry_Indicator"].Equals("Y"))
                        status = "Succeeded (with warnings)";

                    this.tblExecutions.AddRow()
                        .AddCell(
                            new StatusImg
                            {
                                Status = 
                                    status == "Canceled" ? StatusType.Failed :
                                    status == "Executing" ? StatusType.Loading :
                                    status == "Failed" ? StatusType.Failed :
                                    status == "Pending" ? StatusType.Pending :
                                    status == "Succeeded" ? StatusType.Success :
                                    status == "Succeeded (with warnings)" ? StatusType.Warning :
                                    StatusType.NotApplicable
                            },
                            new LiteralControl(" "),
                            new SecuredLink
                            {
                                NavigateUrl = string.Format("../Executions/ExecutionDetails.aspx?executionId={0}", row["Execution_Id"]),
                                EnvironmentId = (int)row["Environment_Id"],
                                Tasks = new[] { SecuredTask.View },
                                Text = row["ExecutionStart_Date"].ToString()
                            },
                            new HtmlEncodedLiteral(string.Format(" to {0}", row["Environment_Name"]))
                        );
                }

                // A single row means no executions were added, so a placeholder row is appended.
                if (this.tblExecutions.Rows.Count == 1)
                    this.tblExecutions.AddRow().AddCell(new LiteralControl("There are no executions for this promotion."));

                // The release notes table gets the same application, release, build and
                // environment values used for every query on this page.
                this.tblReleaseNotes.ApplicationId = this.ApplicationId;
                this.tblReleaseNotes.ReleaseNumber = ReleaseNumber;
                this.tblReleaseNotes.BuildNumber = BuildNumber;
                this.tblReleaseNotes.EnvironmentId = EnvironmentId;

                // The recipe picker is limited to build-promotion recipes and pre-filled with this
                // page's identifiers; the build number is parsed from its query-string text.
                this.ctlRecipes.Controls.Add(new RecipePickerButton(RecipeScopes.PromoteBuild)
                {
                    RecipePropertyInfo = new RecipePropertyInfo
                    {
                        BuildNumber = Util.Int.ParseN(BuildNumber),
                        ReleaseNumber = ReleaseNumber,
                        EnvironmentId = EnvironmentId,
                        ApplicationId = this.ApplicationId
                    }
                });
        }

        protected override SecuredTask[] TasksPerformed
        {
            // Opening this page requires only the View task; override and re-execute permissions
            // are checked separately when the load handler sets control visibility.
            get { return new[] { SecuredTask.View }; }
        }

        /// <summary>
        /// Runs after Promotion_Load on the postback, so all page state has already been rebuilt
        /// from the database.
        /// </summary>
        protected void btnOverridePromotionStatus_Click(object sender, EventArgs e)
        {
            // Stops when page validation fails, such as the validating override reason box
            // rejecting its input, so nothing is written.
            if (!this.IsValid)
                return;

            // Marks the promotion complete and stores the typed text as the override reason.
            StoredProcs.Builds_CompletePromotion((int?)ApplicationContext.ApplicationId, this.ReleaseNumber, this.BuildNumber, this.EnvironmentId, this.txtOverrideReason.Text).ExecuteNonQuery();

            // Redirecting to the same path and query reloads the page with the new status and
            // keeps a browser refresh from posting the override again.
            this.Response.Redirect(this.Request.Url.PathAndQuery);
        }
    }
}
