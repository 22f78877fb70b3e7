/*
 * Shows the confirmation step for committing an edited pipeline's working copy to the raft.
 * CreateChildControls redirects away when there is no working pipeline or nothing has changed, and
 * otherwise runs validation once. GetValidationErrors and GetValidationWarnings are lazy iterators
 * that PipelineValidationResult materializes. A brand-new pipeline with neither errors nor
 * warnings is saved at once. Otherwise the page shows a commit prompt or an error list, the
 * warnings, and a text diff of the stored JSON against the working JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Files;
using Privobex.BuildMaster.Infrastructure;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using static Privobex.BuildMaster.Util;
using static Privobex.BuildMaster.Util.Files;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Security;
using Privobex.UPack.Packaging;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [CanonicalUrl("/pipelines/save")]
    [SecuredTaskRequired(BuildMasterSecuredTask.PipelineEdit)]
    internal sealed class SavePipelinePage : PipelineEditorPage
    {
        public static string BuildUrl(RaftItemId pipelineId, ApplicationId context) => BuildMasterSimplePage.BuildUrlBase<SavePipelinePage>(context, Arg("PipelineId", pipelineId));

        protected override void CreateChildControls()
        {
            var pipeline = this.WorkingPipeline;
            if (pipeline == null)
            {
                this.Context.Response.Redirect(PipelineJsonPage.BuildUrl(this.PipelineId, this.ApplicationId));
                return;
            }

            if (!this.WorkingPipelineChanged)
            {
                this.Context.Response.Redirect(PipelineOverviewPage.BuildUrl(this.PipelineId, this.ApplicationId));
                return;
            }

            var validationResult = this.ValidatePipeline();

            // The steps run in order, so if WriteItem throws, the working file is not deleted and
            // the unsaved edits remain available.
            Action save = () =>
            {
                RaftItems.WriteItem(this.PipelineId, pipeline.ToJson());
                DeleteWorkingFile(this.PipelineId.ToString());

                PipelineCache.InvalidateAll();
                ServiceUtil.Messenger.SendMessage(new Messaging.ReapplyConfigurationMessage());

                this.Context.Response.Redirect(PipelineOverviewPage.BuildUrl(this.PipelineId, this.ApplicationId));
            };

            // Only a pipeline not yet in the raft skips confirmation, and only when validation is
            // entirely clean. An existing pipeline always gets the diff review, even with no
            // issues.
            if (!this.RaftPipelineInfo.Exists && (!validationResult.Errors.Any() && !validationResult.Warnings.Any()))
            {
                save();
                return;
            }
            this.Title = pipeline.Name + " Pipeline";
            // The commit box and the error box have opposite Visible conditions, so exactly one of
            // them appears. The commit button is offered only when there are no errors, and it is
            // relabelled "Commit Changes Anyways" when warnings exist.
            this.MainContent.Add(
                CreatePageBanner(this.ApplicationId, this.Title),
                new ContentContainer(
                    new InfoBox(
                        InfoBoxType.Warning,
                        new H2("There are unsaved changes to the " + pipeline.Name + " pipeline."),
                        new P("A pipeline may be created with warnings, but it will likely cause problems and unexpected behaviors."){Visible = validationResult.Warnings.Any()},
                        new ActionButtonContainer(
                            new ButtonLink
                            {
                                InnerText = "Continue Editing",
                                Class = "button solid grey",
                                Href = PipelineOverviewPage.BuildUrl(this.PipelineId, this.ApplicationId)
                            },
                            new PostBackButtonLink("Commit Changes" + (validationResult.Warnings.Any() ? " Anyways" : ""), save)
                        )){Visible = !validationResult.Errors.Any()},
                    new InfoBox(
                        InfoBoxType.Error,
                        new H2("Cannot save pipeline " + pipeline.Name + " due to errors."),
                        new Ul(validationResult.Errors.Select(e => new Li(e))),
                        new ActionButtonContainer(
                            new ButtonLink
                            {
                                InnerText = "Fix Errors",
                                Class = "button solid grey",
                                Href = PipelineOverviewPage.BuildUrl(this.PipelineId, this.ApplicationId)
                            }
                        )){Visible = validationResult.Errors.Any()},
                    new TitledContainer("Warnings", new Ul(validationResult.Warnings.Select(e => new Li(e)))){Visible = validationResult.Warnings.Any()},
                    this.GetDifferences()
                )
            );
        }
        /// <summary>
        /// Returns an empty control for a new pipeline, since there is no stored version to
        /// compare. Otherwise it diffs the stored pipeline's JSON against the working copy's JSON
        /// and emits one span per difference. Deletions and insertions get the delete or insert
        /// class, and unchanged text gets no class.
        /// </summary>
        private ISimpleControl GetDifferences()
        {
            if (!this.RaftPipelineInfo.Exists)
                return new LiteralHtml();

            var diffs = new Pre { Class = "diffs" };
            string old = this.RaftPipelineInfo.Pipeline.ToJson();
            var differences = Diff.FindDifferences(old, WorkingPipeline.ToJson());
            foreach (var d in differences)
            {
                if (d.DifferenceType == TextDifferenceType.Delete)
                {
                    diffs.Controls.Add(new Span(d.Text) { Class = "delete" });
                }
                else if (d.DifferenceType == TextDifferenceType.Insert)
                {
                    diffs.Controls.Add(new Span(d.Text) { Class = "insert" });
                }
                else
                {
                    diffs.Controls.Add(new Span(d.Text));
                }
            }

            return new TitledContainer("Review Unsaved Changes", new Div(diffs));
        }

        /// <summary>
        /// Both iterators are enumerated inside the PipelineValidationResult constructor, so each
        /// validation pass runs exactly once per call.
        /// </summary>
        private PipelineValidationResult ValidatePipeline()
        {
            return new PipelineValidationResult(this.GetValidationErrors(), this.GetValidationWarnings());
        }
        /// <summary>
        /// Errors start with a full round-trip: the working pipeline is serialized and re-parsed
        /// with Pipeline.CreateFromJson. If that throws, only its message is returned and no
        /// further checks run. A yield return cannot sit inside a try block that has a catch
        /// clause, which is why each failure here is stored in a local and yielded after the try.
        /// </summary>
        private IEnumerable<string> GetValidationErrors()
        {
            string error = null;
            try
            {
                Pipeline.CreateFromJson(this.PipelineId, this.WorkingPipeline.ToJson());
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            if (error != null)
            {
                yield return error;
            }
            else
            {
                
                //commence with real validation

                if (string.IsNullOrEmpty(this.WorkingPipeline.Name))
                {
                    yield return "Pipeline must have a name.";
                }
                // The comparison ignores case, so changing only the letter case of the name
                // passes; any other change must go through the rename page.
                if (!string.Equals(this.WorkingPipeline.Name, this.PipelineId.ItemName, StringComparison.OrdinalIgnoreCase))
                {
                    yield return "Pipeline cannot be renamed from \""+this.PipelineId.ItemName+"\" to \""+this.WorkingPipeline.Name+"\" via editing; use the rename pipeline page.";
                }
                if (!string.IsNullOrEmpty(this.WorkingPipeline.Color))
                {
                    // Only the leading # and a total length of seven characters are checked.
                    if (!this.WorkingPipeline.Color.StartsWith("#") || this.WorkingPipeline.Color.Length != 7)
                    {
                        yield return "Pipeline color must be in the format #RRGGBB.";
                    }
                }

                {
                    //stage names
                    var allStageNames = this.WorkingPipeline.Stages.Select(s => s.Name).ToList();


                    // Only the first blank stage name is reported, together with its position.
                    var firstEmptyName = allStageNames.FirstOrDefault(n => string.IsNullOrWhiteSpace(n));
                    if (firstEmptyName != null)
                    {
                        int index = this.WorkingPipeline.Stages.IndexOf(firstEmptyName);
                        yield return $"A stage name is required, but stage at index {index} does not have a name.";
                    }

                    // Names longer than 50 characters fail, and only the first such name is
                    // reported.
                    var firstTooLongEmptyName = allStageNames.FirstOrDefault(n => n?.Length > 50);
                    if (firstTooLongEmptyName != null)
                    {
                        yield return $"Stage name \"{firstTooLongEmptyName}\" must be 50 characters or fewer.";
                    }

                    //this builds a hashset of all unique stage names, then removed the first use of each unique
                    //stage name, which leaves a list of any stage name that were used more than once.
                    var allUniqueStageNames = this.WorkingPipeline.Stages.Select(s => s.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
                    // Example: names Test, Prod, Test give the set {Test, Prod}. Removing one
                    // occurrence of each leaves [Test], which is reported. The set ignores case
                    // but List.Remove compares exactly, so with Build and build the set keeps
                    // Build, build stays in the list, and it is reported as a duplicate.
                    foreach (var n in allUniqueStageNames)
                    {
                        allStageNames.Remove(n);
                    }

                    if (allStageNames.Count > 0)
                    {
                        yield return $"Stage names must be unique, but \"{allStageNames.First()}\" is used more than once.";
                    }
                }

                // Each pre-deployment step and the Script of each post-deployment step is parsed
                // only to detect failures. Every failing script yields its own error, prefixed
                // with the stage name.
                foreach (var stage in this.WorkingPipeline.Stages)
                {
                    //check pre/post pipeline scripts
                    foreach (var script in stage.PreDeploymentSteps.Concat(stage.PostDeploymentSteps.Select(ps => ps.Script)))
                    {
                        Exception error2 = null;
                        try
                        {
                            _ = PrePostScript.Parse(script);
                        }
                        catch (Exception ex)
                        {
                            error2 = ex;
                        }
                        if (error2 != null)
                        {
                            yield return $"Pipeline stage \"{stage.Name}\": {error2.Message}.";
                        }
                    }
                }

                //parse all pipeline variables
                var allTargets = this.WorkingPipeline.Stages.SelectMany(s => s.Targets).ToList();
                // A variable whose value is null is parsed as an empty string. Each unparsable
                // variable contributes one error naming its key.
                foreach (var variable in this.WorkingPipeline.Variables)
                {
                    string error2 = null;
                    try
                    {
                        Util.Variables.ExtractVariableData(variable.Key, variable.Value.Value ?? "");
                    }
                    catch (Exception ex)
                    {
                        error2 = $"Error parsing pipeline variable \"{variable.Key}\": {ex.Message}";
                    }
                    if (error2 != null)
                    {
                        yield return error2;
                    }
                }

                foreach (var stage in this.WorkingPipeline.Stages)
                {
                    // Start and end times are checked separately with DateTimeOffset.TryParse, so
                    // one window can yield two errors.
                    foreach (var window in stage.Gate.DeploymentWindows)
                    {
                        if (!DateTimeOffset.TryParse(window.StartTime, out var start))
                            yield return $"Deployment window start time '{window.StartTime}' is invalid for '{stage.Name}' stage.";

                        if (!DateTimeOffset.TryParse(window.EndTime, out var end))
                            yield return $"Deployment window end time '{window.EndTime}' is invalid for '{stage.Name}' stage.";
                    }

                    //parse all stage variables
                    foreach (var variable in stage.Variables)
                    {
                        string error2 = null;
                        try
                        {
                            // Stage variables follow the same rule as pipeline variables, with the
                            // stage name added to the message.
                            Util.Variables.ExtractVariableData(variable.Key, variable.Value.Value ?? "");
                        }
                        catch (Exception ex)
                        {
                            error2 = $"Error parsing \"{stage.Name}\" pipeline stage variable \"{variable.Key}\": {ex.Message}";
                        }
                        if (error2 != null)
                        {
                            yield return error2;
                        }
                    }
                }

            }
        }
        /// <summary>
        /// Warnings never block saving; they only change the prompt and add a list. An empty stage
        /// list is warned about. Each reference check then reports just the first unresolved name
        /// it finds across all stage targets.
        /// </summary>
        private IEnumerable<string> GetValidationWarnings()
        {
            if (this.WorkingPipeline.Stages.Count == 0)
                yield return "Pipeline has no pipeline stages.";
            
            var allTargets = this.WorkingPipeline.Stages.SelectMany(s => s.Targets).ToList();
            {
                //all target environments
                var allEnvironments = DB.Environments_GetEnvironments().Select(e => e.Environment_Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
                // Environment names are matched, ignoring case, against every environment returned
                // by the database.
                var error = allTargets.FirstOrDefault(t => !allEnvironments.Contains(t.EnvironmentName));
                if (error != null)
                {
                    yield return $"A referenced target environment name {error.EnvironmentName} does not exist.";
                }
            }

            {
                //all target deploy plans
                var allPlans = RaftItems.GetAllItemsForContext(this.PipelineId.ApplicationId, RaftItemType.BuildMasterDeploymentPlan)
                    .Select(i => i.GetScopedName(this.PipelineId.ApplicationId)).ToHashSet(StringComparer.OrdinalIgnoreCase);
                // A target with no plan name is not checked. Any other plan name must match a
                // deployment plan's name as scoped from this pipeline's application, ignoring
                // case.
                var error = allTargets.FirstOrDefault(t => !string.IsNullOrEmpty(t.PlanName) && !allPlans.Contains(t.PlanName));
                if (error != null)
                {
                    yield return $"A referenced target plan name {error.PlanName} does not exist.";
                }
            }

            {
                //all target servers
                var allServers = DB.Servers_GetServers(true).Select(s => s.Server_Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
                // Server names from all targets are flattened into one sequence, and the first one
                // not among the database servers is reported.
                string error = allTargets.SelectMany(t => t.ServerNames).FirstOrDefault(s => !allServers.Contains(s));
                if (error != null)
                {
                    yield return $"A referenced target server name {error} does not exist.";
                }
            }
        }

        /// <summary>
        /// Holds materialized copies of both sequences, so later Any, Count and repeated
        /// enumeration do not rerun validation. Valid is true when there are no errors.
        /// </summary>
        private sealed class PipelineValidationResult
        {
            public PipelineValidationResult(IEnumerable<string> errors, IEnumerable<string> warnings)
            {
                if (errors == null) throw new ArgumentNullException(nameof(errors));
                if (warnings == null) throw new ArgumentNullException(nameof(warnings));
                this.Errors = errors.ToList().AsReadOnly();
                this.Warnings = warnings.ToList().AsReadOnly();
            }
            public bool Valid => this.Errors.Count == 0;
            public IReadOnlyList<string> Errors { get; }
            public IReadOnlyList<string> Warnings { get; }
        }
    }
}
