/*
 * A modal page that promotes one build to a target environment. It resolves the application,
 * environment and build from the page arguments and throws ArgumentException if any of them is
 * missing. It then gathers the reasons the promotion is not allowed: workflow promotion
 * requirements (skipped when forcing) and a stored-procedure eligibility check. Any such reason
 * hides the form and the Promote button and shows a list of the reasons instead; users with the
 * force permission also get a link that reopens the page in force mode. When the Promote button is
 * clicked, the chosen execution option becomes an execution time, Builds_PromoteBuild runs with
 * both sets of variables as XML, and the modal closes to either the execution progress page or the
 * build page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.StoredProcedures;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.PromotionRequirements;
using static Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.FormFields;
using Privobex.Web.Controls.PageFree;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.Routing;
using FormFieldGroup = Privobex.Web.Controls.FormFields.FormFieldGroup;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds.Promotions
{
    [Tag("promotions")]
    [ApplicationAlternateUrl("/Builds/PromoteBuild.aspx")]
    [ApplicationCanonicalUrl("/builds/promote")]
    [ModalPage]
    [SecuredTaskRequired(SecuredTask.ViewPromotionsAndPromoteBuilds)]
    [Tag("builds")]
    internal sealed class PromoteBuildModalPage : PromotionPageBase
    {
        public PromoteBuildModalPage()
        {
            this.Title = "Promote Build";
        }

        public override PrimaryApplicationNavigationCategory? ApplicationNavigationCategory
        {
            get
            {
                return null;
            }
        }

        public override ResourceVersion TargetClientResourceVersion
        {
            get { return PrivobexLibCR.Versions.jq171; }
        }

        /// <summary>
        /// Force is left out of the URL. As an optional argument it keeps the bool default of
        /// false, so the page opens in normal promotion mode.
        /// </summary>
        public static string BuildUrl(int applicationId, string releaseNumber, string buildNumber, int environmentId)
        {
            return BuildBaseUrl<PromoteBuildModalPage>(
                applicationId,
                Arg("ReleaseNumber", releaseNumber),
                Arg("BuildNumber", buildNumber),
                Arg("EnvironmentId", environmentId)
            );
        }
        /// <summary>
        /// This overload adds the Force argument. The "Force Build to" link in the
        /// ineligible-reasons box uses it with force set to true.
        /// </summary>
        public static string BuildUrl(int applicationId, string releaseNumber, string buildNumber, int environmentId, bool force)
        {
            return BuildBaseUrl<PromoteBuildModalPage>(
                applicationId,
                Arg("ReleaseNumber", releaseNumber),
                Arg("BuildNumber", buildNumber),
                Arg("EnvironmentId", environmentId),
                Arg("Force", force)
            );
        }

        /// <summary>
        /// Read from the query string as a Y/N value. In force mode the workflow promotion
        /// requirements are skipped, the force permission is demanded, and the stored-procedure
        /// check and the promotion both receive the force flag.
        /// </summary>
        [YNQueryStringArgument(IsOptional = true)]
        public bool Force { get; set; }

        protected override void CreateChildControls()
        {
            var ap = StoredProcs.Applications_GetApplication(this.ApplicationId).Execute().Applications_Extended.FirstOrDefault();
            if (ap == null)
                throw new ArgumentException("Invalid application.");

            var env = StoredProcs.Environments_GetEnvironment(this.EnvironmentId).Execute().Environments.FirstOrDefault();
            if (env == null)
                throw new ArgumentException("Invalid environment.");

            // The build supplies the workflow id and the environment ids used to decide which
            // notices appear. ValidateForPromotion fetches it again on its own.
            Builds_Extended build = StoredProcs.Builds_GetBuild(this.ApplicationId, this.ReleaseNumber, this.BuildNumber).Execute().FirstOrDefault();
            if (build == null)
                throw new ArgumentException("Invalid build.");

            // All three radio buttons share a GroupName, so exactly one option is submitted, and
            // "Execute immediately" starts selected.
            var chkExecuteImmediately = new RadioButton() { Text = "Execute immediately", Checked = true, GroupName = "ExecOptions" };
            var chkExecuteLater = new RadioButton() { Text = "Execute on:", GroupName = "ExecOptions" };
            var txtDatePicker = new DatePicker() { Width = 75 };
            var txtTimePicker = new TimePicker();

            var rowExecuteLater = new Div() { Style = "margin-left: 25px;", Controls = { txtDatePicker, new LiteralControl(" at "), txtTimePicker } };

            var chkDoNotExecute = new RadioButton() { Text = "Do not execute", GroupName = "ExecOptions" };

            var txtPromotionNotes = new ValidatingTextBox() { TextMode = TextBoxMode.MultiLine, Rows = 3 };

            // The two variable controls have the same application, release, build and environment.
            // The second one differs only by ExecutionId = 0, and its XML goes to the
            // executionVariables parameter rather than promotionVariables.
            var ctlPromotionVariables = new VariableOverview()
            {
                ApplicationId = this.ApplicationId,
                ReleaseNumber = this.ReleaseNumber,
                BuildNumber = this.BuildNumber,
                EnvironmentId = this.EnvironmentId,
            };
            // Visibility is set at PreRender, so each control is hidden if it has no variables to
            // show by the time the page renders.
            ctlPromotionVariables.PreRender += (s, e) => ctlPromotionVariables.Visible = ctlPromotionVariables.HasVariables;

            var ctlExecutionVariables = new VariableOverview()
            {
                ApplicationId = this.ApplicationId,
                ReleaseNumber = this.ReleaseNumber,
                BuildNumber = this.BuildNumber,
                EnvironmentId = this.EnvironmentId,
                ExecutionId = 0
            };
            ctlExecutionVariables.PreRender += (s, e) => ctlExecutionVariables.Visible = ctlExecutionVariables.HasVariables;

            var ineligibleReasons = this.ValidateForPromotion();

            // Whether the user may force this build is checked for this application and
            // environment; no release or build is passed.
            bool includeForceButton = WebUserContext.CanPerformTask(SecuredTask.ForceBuildToCascadeDeployment, null, this.ApplicationId, this.EnvironmentId);

            // A forced URL opened without the permission throws here, so no forced promotion form
            // is ever built for that user.
            if (this.Force && ! includeForceButton)
                throw new SecurityException("You are not authorized to force builds");

            // Because Force without the permission has already thrown, the Force part of this
            // condition is always true at this point, and visibility depends only on there being
            // no ineligible reasons. For example, Force = true with the permission and an empty
            // list shows a "Force Build" button.
            var btnPromote = new PostBackButtonLink()
            {
                Visible = !ineligibleReasons.Any() && ((this.Force && includeForceButton) || !this.Force),
                InnerText = this.Force ? "Force Build" : "Promote Build"
            };
            
            btnPromote.Click += (s, e) =>
            {
                // Null means the promotion is recorded but not executed. Immediate execution uses
                // the current UTC time.
                DateTime? execTime = null;
                if (chkExecuteImmediately.Checked)
                {
                    execTime = DateTime.UtcNow;
                }
                else if (chkExecuteLater.Checked)
                {
                    var selectedDate = txtDatePicker.Value;
                    var selectedTime = txtTimePicker.TimeFromMidnight;
                    // The date and the time-of-day offset are added together. For example, a
                    // picked day at midnight plus 14:30 from midnight gives 14:30 on that day.
                    // ToUniversalTime then converts it, treating a value not marked as UTC as
                    // server-local time.
                    var selectedDateTime = selectedDate != null && selectedTime != null
                                               ? selectedDate.Value + selectedTime.Value
                                               : (DateTime?)null;
                    // No date or no time picked gives null, the same as not executing.
                    execTime = selectedDateTime == null ? (DateTime?)null : selectedDateTime.Value.ToUniversalTime();
                }

                // The environment sequence is never overridden here, and the force flag follows
                // the page's Force argument.
                StoredProcs.Builds_PromoteBuild(applicationId: this.ApplicationId,
                    releaseNumber: this.ReleaseNumber,
                    buildNumber: this.BuildNumber,
                    promotionNotes: txtPromotionNotes.Text,
                    executeAfterDate: execTime,
                    forcePromote: this.Force ? YN.Yes : YN.No,
                    overrideEnvironmentSequence: YN.No,
                    toEnvironmentId: this.EnvironmentId,
                    promotionVariables: ctlPromotionVariables.GetVariablesXml(),
                    executionVariables: ctlExecutionVariables.GetVariablesXml()
                ).Execute();
                // Any execution time, including a future one, leads to the execution progress
                // page. Only "Do not execute" or an incomplete date and time lead back to the
                // build page.
                if (execTime != null)
                    this.CloseModalWindow(ExecutionInProgressPage.BuildUrl(this.ApplicationId, this.ReleaseNumber, this.BuildNumber));
                else
                    this.CloseModalWindow(WUtil.RoutedUrl<Build>(this.ApplicationId, "releaseNumber=" + ReleaseNumber, "buildNumber=" + BuildNumber));
            };

            // The Variables section is hidden at PreRender when neither variable control has
            // anything to show, so no empty heading appears.
            var ffgVariables = new StyledTwoColumnFormFieldSet()
            {
                Description =
                    new FormFieldSetDescription()
                    {
                        Heading = "Variables",
                        Text =
                            "Provide variable values for the Promotion."
                    }
            };
            ffgVariables.Controls.Add(
                new StyledFormField
                {
                    Controls =
                        {
                            ctlPromotionVariables,
                            ctlExecutionVariables
                        }
                });
            ffgVariables.PreRender +=
                (s, e) => ffgVariables.Visible = ctlPromotionVariables.HasVariables || ctlExecutionVariables.HasVariables;


            // This replaces the constructor's generic title now that the application and
            // environment names are known.
            this.Title = string.Format("Promote {0} {1} Build {2} to {3}",
                                       ap.Application_Name,
                                       this.ReleaseNumber,
                                       this.BuildNumber,
                                       env.Environment_Name);
            // The first box lists the ineligible reasons and appears only when there is at least
            // one. It is Critical in force mode and a Warning otherwise. Its force link appears
            // only for users allowed to force who are not already forcing. The second box appears
            // when the build's next environment is its final one and the auto-deploy flag is "Y".
            this.MainContent.Add(
                new InfoBox(this.Force ? InfoBox.InfoBoxTypes.Critical : InfoBox.InfoBoxTypes.Warning,
                            new Control[]
                                {
                                    new P(
                                        string.Format(
                                            "Build {0} cannot be {1} at this time:",
                                            this.BuildNumber,
                                            (this.Force ? "forced" : "promoted"))),
                                    new Ul(
                                        ineligibleReasons.Select(e => new Li {InnerText = e})),
                                    new Div
                                        {
                                            Visible = includeForceButton && !Force,
                                            Style = "margin-top: 15px;",
                                            Controls =
                                                {
                                                    new ActionButtonContainer(
                                                        new ButtonLink
                                                            {
                                                                InnerText = string.Format(
                                                                    "Force Build to {0}",
                                                                    env.Environment_Name),
                                                                Href =
                                                                    PromoteBuildModalPage.BuildUrl(
                                                                        this.ApplicationId,
                                                                        this.ReleaseNumber,
                                                                        this.BuildNumber,
                                                                        this.EnvironmentId.Value,
                                                                        true)
                                                            })
                                                }
                                        }
                                }) {Visible = ineligibleReasons.Count > 0},
                new InfoBox(InfoBox.InfoBoxTypes.Note,
                            new Control[]
                                {
                                    new P(
                                        "This release's status will change to \"Deployed\" when this promotion is completed successfully. This means that no additional builds will be able to be created for this release. To change this behavior, edit the ",
                                        new A
                                            {
                                                InnerText = "workflow policies",
                                                Href = Pages.Applications.Workflows.WorkflowDetailsPage.BuildUrl(this.ApplicationId, build.Workflow_Id),
                                                Target = "_parent"
                                            },
                                        " for this workflow.")
                                }
                    ) {Visible = (build.Next_Environment_Id == build.Final_Environment_Id && build.AutoDeployRelease_Indicator == "Y")},
                new InfoBox(InfoBox.InfoBoxTypes.Warning,
                            new Control[]
                                {
                                    new P(
                                        "By promoting to the final environment, the environment sequence policy will be voided and anyone with valid privileges to promote a build will be able to promote to any environment in this workflow.")
                                })
                                {
                                    // This warning about voiding the environment sequence shows
                                    // only when the user is forcing into the workflow's final
                                    // environment, auto-deploy is off, and out-of-sequence
                                    // promotions are not already allowed.
                                    Visible = Force &&
                                              EnvironmentId == build.Final_Environment_Id &&
                                              build.AutoDeployRelease_Indicator == "N" &&
                                              build.AllowOutOfSequencePromotions_Indicator == "N"
                                },
                new FormFieldGroup
                    {
                        FormFieldSets =
                            {
                                new StyledTwoColumnFormFieldSet
                                    {
                                        // The three radio buttons are placed as separate fields,
                                        // and the date and time pickers sit indented under
                                        // "Execute on:".
                                        Description =
                                            new FormFieldSetDescription()
                                                {
                                                    Heading = "Execution Options",
                                                    Text =
                                                        "An execution may be run immediately, scheduled for a future date and time, or executed manually."
                                                },
                                        FormFields =
                                            {
                                                new StyledFormField
                                                    {
                                                        Controls =
                                                            {
                                                                chkExecuteImmediately
                                                            }
                                                    },
                                                new StyledFormField
                                                    {
                                                        Controls =
                                                            {
                                                                chkExecuteLater,
                                                                rowExecuteLater
                                                            }
                                                    },
                                                new StyledFormField
                                                    {
                                                        Controls =
                                                            {
                                                                chkDoNotExecute
                                                            }
                                                    }
                                            }
                                    },
                                ffgVariables,
                                new StyledTwoColumnFormFieldSet
                                    {
                                        Description = new FormFieldSetDescription()
                                            {
                                                Heading = "Promotion Notes",
                                                Text = "Optionally describe the conditions or circumstances surrounding this promotion."
                                            },
                                        Controls = 
                                        {
                                            new StyledFormField
                                            {
                                                // The notes box has no Required setting, so empty
                                                // notes are sent as-is.
                                                LabelText = "Promotion Notes:",
                                                Controls = 
                                                {
                                                    txtPromotionNotes
                                                }
                                            }
                                        }
                                    }
                            },
                        Visible = ineligibleReasons.Count == 0
                    },
                new ActionButtonContainer(btnPromote, new CloseModalButtonLink()));
        }

        /// <summary>
        /// An empty list means the build may be promoted. In force mode the workflow promotion
        /// requirements are not checked, but the stored-procedure eligibility check always runs
        /// with the force flag, and its reason text is added when it reports "N". First() is used
        /// because CreateChildControls has already thrown if the build is missing.
        /// </summary>
        private List<string> ValidateForPromotion()
        {
            var build =
                StoredProcs.Builds_GetBuild(this.ApplicationId, this.ReleaseNumber, this.BuildNumber)
                    .Execute()
                    .First();
            var errors = new List<string>();

            if (!this.Force)
            {
                errors.AddRange(
                    PromotionRequirements.ValidateForPromotion(
                        new PromotionContext(
                            build.Application_Id,
                            build.Release_Number,
                            build.Build_Number,
                            build.Current_Environment_Id,
                            this.EnvironmentId.Value),
                        build.Workflow_Id).ValidationErrors);
            }

            // The eligibility result comes back through the procedure object's properties, which
            // are read only after ExecuteNonQuery has run.
            var p = StoredProcs.Builds_ValidateForPromotion(
                applicationId: this.ApplicationId, 
                releaseNumber: this.ReleaseNumber, 
                buildNumber: this.BuildNumber, 
                sourceReleaseNumber: null, 
                sourceBuildNumber: null, 
                forcePromote: Force ? "Y" : "N", 
                overrideEnvironmentSequence: "N", 
                toEnvironmentId: this.EnvironmentId
                );
            p.ExecuteNonQuery();

            if (p.Eligible_Indicator == "N")
                errors.Add(p.IneligibleReason_Text);

            return errors;
        }
    }
}
