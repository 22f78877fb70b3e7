/*
 * Builds a release-scope gadget that shows a build's progress through its required promotion
 * environments and offers a button to mark the build deployed. CreateFullSizeGadgetControl loads
 * the build and its required promotions with one stored procedure and hands them to
 * BuildPromotionStatusTimeline. That timeline wraps each promotion in a
 * TimelineEnvironmentContext, which decides the status, date, link text and link target from the
 * promotion state and the current user's permissions, and then turns the result into a
 * Timeline3Item. Script emitted beside the timeline re-requests the page when approvals change and
 * swaps in the freshly rendered container. The button row shows only when the build can be
 * promoted onward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds.Promotions;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Data;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Extensibility.Gadgets.Build
{
    [GadgetProperties("Promotion Status", "Displays the progress of a build through a workflow and allows promotion and creation of new builds.", GadgetScope.Release)]
    public sealed class BuildPromotionStatusGadget : GadgetBase
    {
        public override Control CreateFullSizeGadgetControl(GadgetContext context)
        {
            var results = StoredProcs.Builds_GetRequiredPromotions(
                context.ApplicationId,
                context.ReleaseNumber,
                context.BuildNumber
                )
                .Execute();

            // First() throws if the procedure returns no build row.
            var build = results.Builds_Extended.First();
            var promotions = results.Builds_RequiredPromotions.ToList();

            // The fixed ID gives the container the ClientID that the script below uses both as the
            // partial-render header value and as the jQuery selector.
            var divContainer = new Div(
                new BuildPromotionStatusTimeline(promotions, build)
                )
                {
                    ID = "buildPromotionStatusGadget"
                };

            // On document ready, the script listens on the document for 'bmx-approvalschanged'. It
            // POSTs to the current URL with a header naming the container and replaces the
            // container's HTML with the response, so only the timeline refreshes.
            var jQueryDelegator = new RenderJQueryDocReadyDelegator(
                w =>
                {
                    w.Write("$(document).on('bmx-approvalschanged', function() {");
                    w.Write("$.ajax({");
                    w.Write("type: 'POST',");
                    w.Write("url: window.location.href,");
                    // Doubled braces are literal braces, because this Write overload treats its
                    // text as a format string.
                    w.Write("headers: {{ 'inedojq-partialrender': '{0}' }},", divContainer.ClientID);
                    w.Write("success: function(data) {{ $('#{0}').html(data); }}", divContainer.ClientID);
                    w.Write("});");
                    w.Write("});");
                }
            );

            // All of these must hold. The build is active and not auto-deployed. It sits in some
            // environment. Its current promotion is completed or absent. Out-of-sequence promotion
            // is allowed, or the current environment is the final one. The user may promote into
            // the next environment.
            var isPromotionAvailable =
                (build.BuildStatus_Name == BuildStatus.Active && build.AutoDeployRelease_Indicator == YNIndicator.No)
                && build.Current_Environment_Id.HasValue
                && (build.Current_PromotionStatus_Name == PromotionStatus.Completed || build.Current_PromotionStatus_Name == null)
                && (
                    build.AllowOutOfSequencePromotions_Indicator == YNIndicator.Yes
                    || (build.Current_Environment_Id == build.Final_Environment_Id)
                )
                && WebUserContext.CanPerformTask(SecuredTask.BuildsPromote, applicationId: build.Application_Id, environmentId: build.Next_Environment_Id);

            return new StyledTable(
                new StyledTableHeaderRow("Promotion Status"),
                new StyledTableRow(
                    new StyledTableCell(
                        divContainer,
                        jQueryDelegator
                    )
                ),
                new StyledTableRow(
                    new StyledTableCell(
                        new ActionButtonContainer(
                            new OpenModalButtonLink()
                            {
                                InnerText = "Mark Build #" + build.Build_Number + " Deployed",
                                Href = DeployBuildPage.BuildUrl(build.Application_Id, build.Release_Number, build.Build_Number),
                                ModalHeight = 300 
                            }
                        )
                    )
                )
                {
                    // The initializer applies to the button row only, so the header and timeline
                    // always render.
                    Visible = isPromotionAvailable
                }
            );
        }

        /// <summary>
        /// Computes, in its constructor, everything one timeline entry displays. It runs three
        /// permission checks per promotion, plus one validation procedure when the promotion has
        /// not happened yet.
        /// </summary>
        private sealed class TimelineEnvironmentContext
        {
            public StatusType EnvironmentStatus { get; private set; }
            public bool TimelineEnabled { get; private set; }
            public string EnvironmentName { get; private set; }
            public string FormattedUtcDate { get; private set; }
            public string TimelineUrl { get; private set; }
            public string LinkText { get; private set; }
            public bool TextLinkVisible { get; private set; }

            public TimelineEnvironmentContext(Builds_RequiredPromotions promotion, Builds_Extended build)
            {
                this.EnvironmentName = promotion.Environment_Name;
                var AllowOutOfSequencePromotions = build.AllowOutOfSequencePromotions_Indicator == YNIndicator.Yes;

                var canDeploy = WebUserContext.CanPerformTask(SecuredTask.BuildsDeploy, applicationId: build.Application_Id, environmentId: promotion.Environment_Id);
                var canPromote = WebUserContext.CanPerformTask(SecuredTask.BuildsPromote, applicationId: build.Application_Id, environmentId: promotion.Environment_Id);
                var canForceDeploy = WebUserContext.CanPerformTask(SecuredTask.BuildsForceDeploy, applicationId: build.Application_Id, environmentId: promotion.Environment_Id);

                // Not yet promoted to this environment: no date, and the link defaults to the
                // promote page.
                if (promotion.Promoted_Date == null)
                {
                    this.FormattedUtcDate = string.Empty;
                    this.TimelineUrl = PromoteBuildPage.BuildUrl(promotion.Application_Id, promotion.Release_Number, promotion.Build_Number, promotion.Environment_Id);

                    // The validation result decides whether a normal or a forced promotion is
                    // offered.
                    var spValidate = StoredProcs.Builds_ValidateForPromotion(build.Application_Id, build.Release_Number, build.Build_Number, environmentId: promotion.Environment_Id);
                    spValidate.Execute();

                    // Eligible means a normal "deploy" link, which is kept only if the user may
                    // promote.
                    if (spValidate.Eligible_Indicator)
                    {
                        this.EnvironmentStatus = StatusType.Normal;
                        this.LinkText = "deploy";

                        if (!canPromote)
                        {
                            this.TimelineUrl = null;
                        }
                    }
                    else
                    {
                        // Ineligible, but either out-of-sequence promotion is allowed or this is
                        // the next environment, so a "force" link is offered to users who may
                        // force deploy.
                        if (AllowOutOfSequencePromotions || promotion.Environment_Id == build.Next_Environment_Id)
                        {
                            this.EnvironmentStatus = StatusType.CompletedWarning;
                            this.LinkText = "force";

                            if (!canForceDeploy)
                                this.TimelineUrl = null;
                        }
                        else
                        {
                            // Should not ever reach this state
                            this.EnvironmentStatus = StatusType.Disabled;
                            this.LinkText = string.Empty;
                            this.TimelineUrl = null;
                        }
                    }
                }
                else
                {
                    // Already promoted: show the promotion date and map its status
                    // case-insensitively, so Completed becomes Completed, Failed becomes Warning,
                    // and anything else becomes Normal.
                    this.FormattedUtcDate = WUtil.FormatUtcDateTime(promotion.Promoted_Date, DateTimeFormat.ShortDateTime);
                    this.EnvironmentStatus = PrivobexLib.Util.Switch<string, StatusType>(promotion.PromotionStatus_Name, StringComparer.OrdinalIgnoreCase)
                        .Case(PromotionStatus.Completed, StatusType.Completed)
                        .Case(PromotionStatus.Failed, StatusType.Warning)
                        .Default(StatusType.Normal)
                        .End();

                    // This overrides the mapped status while the build's current execution is
                    // running for a promotion still awaiting execution.
                    if (promotion.PromotionStatus_Name == PromotionStatus.AwaitingExecution && build.Current_ExecutionStatus_Name == ExecutionStatus.Executing)
                        this.EnvironmentStatus = StatusType.Executing;

                    // Failed promotions, mapped to Warning, get "override", and every other
                    // promoted state gets "details".
                    if (this.EnvironmentStatus == StatusType.Warning)
                        this.LinkText = "override";
                    else
                        this.LinkText = "details";

                    // Without deploy permission, TimelineUrl stays null, so the entry shows no
                    // link.
                    if (canDeploy)
                        this.TimelineUrl = PromotionDetailsPage.BuildUrl(promotion.Application_Id, promotion.Release_Number, promotion.Build_Number, promotion.Environment_Id);
                }
            }
        }

        /// <summary>
        /// Timeline whose items are built from the promotions in their given order, one item per
        /// promotion.
        /// </summary>
        private sealed class BuildPromotionStatusTimeline : Timeline3
        {
            public BuildPromotionStatusTimeline(IEnumerable<Builds_RequiredPromotions> promotions, Builds_Extended build)
                : base(promotions.Select(p => CreateItem(new TimelineEnvironmentContext(p, build))))
            {
                this.IsIdRequired = false;
            }

            /// <summary>
            /// Each item carries the environment name and status, then two list entries: the date,
            /// which is empty before promotion, and an entry holding an optional status icon and an
            /// optional link.
            /// </summary>
            private static Timeline3Item CreateItem(TimelineEnvironmentContext context)
            {
                var item = new Timeline3Item()
                {
                    Title = context.EnvironmentName,
                    Status = context.EnvironmentStatus
                };

                var li = new Li();

                // Only Executing, Completed and Warning get an icon. Normal, CompletedWarning and
                // Disabled show none.
                if (context.EnvironmentStatus == StatusType.Executing || context.EnvironmentStatus == StatusType.Completed || context.EnvironmentStatus == StatusType.Warning)
                {
                    li.Controls.Add(
                        new StatusImg()
                        {
                            Status = context.EnvironmentStatus
                        },
                        new LiteralControl(" ")
                    );
                }

                // A null or empty URL drops the link entirely, so its LinkText is never shown.
                if (!string.IsNullOrEmpty(context.TimelineUrl))
                {
                    li.Controls.Add(
                        new ModalHyperLink()
                        {
                            NavigateUrl = context.TimelineUrl,
                            Text = context.LinkText
                        }
                    );
                }

                item.AddItems(
                    new Li(context.FormattedUtcDate),
                    li
                );

                return item;
            }
        }
    }
}
