/*
 * Builds a modal page that adds or edits one automatic approval requirement on a stage's gate.
 * With no Type in the query string, Index is required and the existing requirement at that
 * position is loaded and bound, and Type is then taken from it. With a Type, the editor for that
 * type starts empty and a new instance is created only at save time. Save writes the editor's
 * values into the instance, then either replaces the entry at Index or appends to
 * AutomaticApprovals, saves the pipeline and closes the modal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensibility.PromotionRequirements;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Editors;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Pipelines;
using PromotionRequirementEditor = Privobex.BuildMaster.Extensibility.PromotionRequirements.PromotionRequirementEditor;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [ModalPage(MinimumWidth = 650, MinimumHeight = 450)]
    [CanonicalUrl("/pipelines/edit-requirement")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManagePipelines)]
    internal sealed class EditPromotionRequirementPage : PipelineEditorPage
    {
        /// <summary>
        /// A type without an index gives a URL for adding a requirement of that type, and an index
        /// alone opens the existing requirement for editing.
        /// </summary>
        public static string BuildUrl(RaftItemId pipelineId, string stageName, int? index = null, Type type = null)
        {
            return HttpArgumentProvider.BuildUrl<EditPromotionRequirementPage>(
                Arg("PipelineId", pipelineId),
                Arg("Stage", stageName),
                Arg("Index", index),
                Arg("Type", type)
            );
        }

        [QueryStringArgument]
        public string Stage { get; set; }
        /// <summary>
        /// The new modifier hides an inherited member named Index, so this optional query-string
        /// value is the one the page reads.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public new int? Index { get; set; }
        [QualifiedTypeQueryStringArgument(IsOptional = true)]
        public Type Type { get; set; }

        protected override void CreateChildControls()
        {
            var stage = this.WorkingPipeline?.Stages.TryGetStage(this.Stage);
            if (stage == null)
            {
                this.CloseModalWindow();
                return;
            }

            ExtensionEditor editor;
            PromotionRequirement instance;
            // Without a type the page can only edit, so it needs an index to find the requirement.
            if (this.Type == null)
            {
                if (this.Index == null)
                    throw new ArgumentNullException(nameof(this.Index));

                // With two approvals, for example, an index of 2 or more throws here instead of
                // failing later in the list indexer.
                if (this.Index >= stage.Gate.AutomaticApprovals.Count)
                    throw new IndexOutOfRangeException($"Automatic approval gate index {this.Index} not found in {this.WorkingPipeline.Name} pipeline stage {this.Stage}.");

                instance = stage.Gate.AutomaticApprovals[this.Index.Value];
                editor = PromotionRequirementEditor.GetEditor(instance.GetType());
                editor.BindToInstance(instance);
                // Setting Type from the loaded instance lets the title and the save path treat
                // both modes alike.
                this.Type = instance.GetType();
            }
            else
            {
                editor = PromotionRequirementEditor.GetEditor(this.Type);
                instance = null;
            }

            // If the type has no DisplayNameAttribute the name is blank and the title becomes
            // "Edit  Approval".
            this.Title = "Edit " + this.Type.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName + " Approval";

            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save"
            };

            btnSave.Click += (s, e) =>
            {
                // In add mode instance is still null here, so it is created from Type; in edit
                // mode the bound instance is updated in place.
                instance = instance ?? (PromotionRequirement)Activator.CreateInstance(this.Type);
                editor.WriteToInstance(instance);

                // Local helper that overwrites the entry at Index when one was given and otherwise
                // appends, so a Type passed together with an Index replaces that position with a
                // new instance.
                void insertOrSet<T>(IList<T> list, T newItem)
                {
                    if (this.Index != null)
                    {
                        list[this.Index.Value] = newItem;
                    }
                    else
                    {
                        list.Add(newItem);
                    }
                }

                insertOrSet(stage.Gate.AutomaticApprovals, instance);

                SaveWorkingPipelineAndClose();
            };

            this.MainContent.Add(
                editor.EditorControl,
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
