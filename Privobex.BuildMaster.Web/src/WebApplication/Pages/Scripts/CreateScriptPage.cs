/*
 * A modal form creates an empty plan, module or script in a chosen raft for an application. The
 * query string gives the item type and, for scripts, a file extension. The page checks that pair
 * first and throws on any mismatch before it builds controls. The Create postback writes the
 * content through RaftItems.WriteItem and closes the modal. Modules get a generated empty
 * template. Plans and scripts are stored with empty text.
 */
using System;
using System.IO;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Rafts;
using Privobex.ExecutionEngine;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Scripts
{
    [ModalPage]
    [CanonicalUrl("/scripts/create")]
    internal sealed class CreateScriptPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Builds the page link from the item type, the optional application and the optional
        /// extension. Callers must pass ".ps1" or ".sh" as scriptType for scripts and nothing for
        /// modules and plans, or the page will throw.
        /// </summary>
        public static string BuildUrl(RaftItemType itemType, ApplicationId? applicationId = null, string scriptType = null)
        {
            return HttpArgumentProvider.BuildUrl<CreateScriptPage>(
                Arg("ItemType", itemType),
                Arg("ScriptType", scriptType),
                Arg("ApplicationId", applicationId)
            );
        }

        [QueryStringArgument]
        public RaftItemType ItemType { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public string ScriptType { get; set; }

        [IdQueryStringArgument(IsOptional = true)]
        public ApplicationId ApplicationId { get; set; }

        protected override void CreateChildControls()
        {
            string friendlyName = null;

            // Only scripts get a friendly prefix. For example, Script with ".ps1" gives the title
            // "Create PowerShell Script". For modules and plans friendlyName stays null, and
            // string concatenation treats null as empty.
            switch (this.ItemType)
            {
                case RaftItemType.Script:
                    if (this.ScriptType == ".ps1")
                    {
                        friendlyName = "PowerShell";
                    }
                    else if (this.ScriptType == ".sh")
                    {
                        friendlyName = "Shell";
                    }
                    else
                    {
                        throw new InvalidOperationException(this.ScriptType + " is an invalid ScriptType");
                    }
                    break;
                case RaftItemType.Module:
                case RaftItemType.Plan:
                    // Modules and plans take their name without an extension, so any ScriptType
                    // sent with them is rejected.
                    if (!string.IsNullOrEmpty(this.ScriptType))
                    {
                        throw new InvalidOperationException(this.ScriptType + " is an invalid ScriptType");
                    }
                    break;
                default:
                    throw new InvalidOperationException($"{this.ItemType} is an invalid ItemType");
            }

            var typeName = this.ItemType.ToString();
            if (this.ItemType == RaftItemType.Plan)
            {
                typeName = "Deployment Plan";
            }

            this.Title = "Create " + friendlyName + " " + typeName;

            var ddlRafts = new Select(
                DB.Rafts_GetRafts().Select(r => new Option(r.Raft_Name, r.Raft_Id.ToString()))
            );
            // Plans are checked with the plan name rule. Every other type, scripts included, is
            // checked with the module rule.
            var txtName = new SimpleInput()
            {
                Required = true,
                ServerValidate = this.ItemType == RaftItemType.Plan ? CommonNameValidator.Plan : (Func<string, ValidationResults>)CommonNameValidator.Module
            };

            var btnCreate = new PostBackButtonLink(this.Title, () =>
            {
                using var writer = new StringWriter();

                // A module starts as a template named after the item, with no parameters and an
                // empty body. Other types leave the writer empty, so they are stored with empty
                // text.
                if (this.ItemType == RaftItemType.Module)
                {
                    new NamedTemplate(txtName.Value, Enumerable.Empty<TemplateArgumentInfo>(), new ScopedStatementBlock(Enumerable.Empty<Statement>())).Write(new ScriptWriter(writer));
                }

                // The item name is the typed name plus the extension, for example "deploy" plus
                // ".ps1" gives "deploy.ps1". When the dropdown value parses to null, the default
                // raft id is used instead.
                RaftItems.WriteItem(
                    new RaftItemId(new RaftId(AH.ParseInt(ddlRafts.SelectedValue) ?? RaftId.DefaultRaftId.Id), this.ApplicationId, this.ItemType, txtName.Value + this.ScriptType),
                    writer.ToString()
                );
                this.CloseModalWindow(true);
            });

            // The raft picker is shown only for global items when there is more than one raft.
            // Otherwise the hidden dropdown's selected value decides the raft.
            this.MainContent.Add(
                new SlimFormField("Raft:", ddlRafts) { Visible = ddlRafts.Items.Count > 1 && this.ApplicationId.IsGlobal },
                new SlimFormField("Name:", txtName),
                new ActionButtonContainer(
                    btnCreate,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
