/*
 * A modal page renames a plan, module or script in its raft. It loads the item and returns 404
 * when the item does not exist. The new name is checked against the rules for the item type and
 * must also parse as a raft item id in the same scope. On Rename, the item is re-read and a script
 * keeps its old extension. A module has its single template renamed to match. The raft is then
 * chosen from the item's scope, and the content is written, renamed or copied, and committed.
 * Privileges are checked per item type as on the delete page.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.Extensibility.RaftRepositories;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Security;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Parser;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Scripts
{
    [ModalPage(MinimumWidth = 600, MinimumHeight = 400)]
    [CanonicalUrl("/scripts/rename")]
    [PageTitle("Rename Script")]
    internal sealed class RenameScriptPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        public static string BuildUrl(RaftItemId scriptId)
        {
            return HttpArgumentProvider.BuildUrl<RenameScriptPage>(Arg("ScriptId", scriptId));
        }

        [RaftItemIdQueryStringArgument]
        public RaftItemId ScriptId { get; set; }

        protected override FauxMasterPage FauxMasterPage => FauxMasterPages.PopupWindowPage;
        public int? ApplicationId => this.ScriptId.ApplicationId;

        protected override async Task CreateChildControlsAsync()
        {
            // The item is loaded before any control is built, so a stale or wrong id gives a 404
            // instead of an empty form.
            var scriptInfo = await RaftItems.GetItemAsync(this.ScriptId);
            if (!scriptInfo.Exists)
            {
                throw new HttpException(404, "Invalid script ID.");
            }

            var script = scriptInfo.Item;

            var txtName = new SimpleInput()
            {
                Required = true,
                ServerValidate = val =>
                {
                    // This result is kept only when the item type matches none of the three
                    // branches.
                    var results = new ValidationResults(false, "Unable to validate script name");

                    if (this.ScriptId.ItemType == RaftItemType.Plan)
                    {
                        results = CommonNameValidator.Plan(val);
                    }
                    else if (this.ScriptId.ItemType == RaftItemType.Module)
                    {
                        results = CommonNameValidator.Module(val);
                    }
                    else if (this.ScriptId.ItemType == RaftItemType.Script)
                    {
                        results = CommonNameValidator.Script(val);
                    }

                    if (!results.IsValid)
                    {
                        return results;
                    }

                    // For global items the name is prefixed to match the id syntax, for example
                    // "MyPlan" becomes "global::MyPlan". The check then tries to parse it as a
                    // raft item id.
                    if (this.ScriptId.ApplicationId.IsGlobal)
                    {
                        val = "global::" + val;
                    }

                    if (RaftItemId.TryParse(this.ScriptId.ItemType, this.ScriptId.ApplicationId, val) == null)
                    {
                        return new ValidationResults(false, "invalid script name");
                    }

                    return true;
                }
            };

            var btnRename = new PostBackButtonLink
            {
                InnerText = "Rename Script",
                ClickAsync = async () =>
                {
                    var newName = txtName.Value;

                    // A script keeps its extension, compared case-insensitively. For example,
                    // renaming "deploy.ps1" to "release" gives "release.ps1", and "release.PS1" is
                    // left as typed. Plans and modules are left as typed.
                    if (this.ScriptId.ItemType == RaftItemType.Script)
                    {
                        if (this.ScriptId.ItemName.EndsWith(".ps1", StringComparison.OrdinalIgnoreCase) && !newName.EndsWith(".ps1", StringComparison.OrdinalIgnoreCase))
                        {
                            newName += ".ps1";
                        }

                        if (this.ScriptId.ItemName.EndsWith(".sh", StringComparison.OrdinalIgnoreCase) && !newName.EndsWith(".sh", StringComparison.OrdinalIgnoreCase))
                        {
                            newName += ".sh";
                        }
                    }

                    // The item is read again at click time, so the latest stored text is what gets
                    // written under the new name.
                    var scriptInfo = await RaftItems.GetItemAsync(this.ScriptId);

                    RaftRepository2 raft;

                    // Global items open the raft named in the id. Application items open the
                    // application's own raft. The using block disposes either one after the
                    // commit.
                    if (this.ScriptId.ApplicationId.IsGlobal)
                    {
                        raft = await Factory.CreateRaftAsync(this.ScriptId.RaftId);
                    }
                    else
                    {
                        raft = await Factory.CreateApplicationRaftAsync(this.ScriptId.ApplicationId);
                    }

                    using (raft)
                    {
                        var fileText = scriptInfo.Item.ReadAllText();

                        // Reflect the name change in the module's template declaration
                        if (this.ScriptId.ItemType == RaftItemType.Module)
                        {
                            // The module text is rewritten only when it compiles, has exactly one
                            // template, and that template is named after the old item name.
                            // Otherwise the text is saved unchanged. The rewrite keeps the
                            // top-level statements and the old template's parameters and body.
                            var compiled = Compiler.CompileText(fileText);

                            if (compiled.Script is not null && compiled.Script.Templates.Count == 1 && compiled.Script.Templates.TryGetValue(this.ScriptId.ItemName, out var oldTemplate))
                            {
                                using var sw = new StringWriter();
                                var writer = new ScriptWriter(sw);
                                new ScopedStatementBlock(compiled.Script.Statements, new[] { new NamedTemplate(newName, oldTemplate.Parameters.Values, oldTemplate.Body) }).Write(writer);
                                fileText = sw.ToString();
                            }
                        }

                        // A database raft writes the updated text under the old name and then
                        // renames the item in place. Other rafts write a copy under the new name
                        // and only then delete the old one, so the content already exists under
                        // the new name before the old item is removed.
                        if (raft is DatabaseRaftRepository2 dbraft)
                        {
                            await raft.WriteRaftItemAsync(this.ScriptId.ItemType, this.ScriptId.ItemName, fileText);
                            await dbraft.RenameRaftItemAsync(this.ScriptId.ItemType, this.ScriptId.ItemName, newName);
                        }
                        else
                        {
                            await raft.WriteRaftItemAsync(this.ScriptId.ItemType, newName, fileText);
                            await raft.DeleteRaftItemAsync(this.ScriptId.ItemType, this.ScriptId.ItemName);
                        }

                        // Nothing is kept until the commit, which is made in the current user's
                        // name. The modal closes only after the commit.
                        await raft.CommitAsync(this.User.UserInfo);
                        this.CloseModalWindow(true);
                    }
                }
            };

            this.MainContent.Add(
                new FlexPopupEditor(
                    new ContentContainer(
                        InfoBox.Warning(new P("Renaming a script may cause deployment failures.  You will need to reconfigure your targets in each stage of your release pipeline where this script was used.")),
                        new SlimFormField("Current name", this.ScriptId.ItemName),
                        new SlimFormField("Rename to", txtName)
                    ),
                    new FlexActionButtonContainer(btnRename, new CloseModalButtonLink { InnerText = "Cancel" })
                )
            );
        }

        /// <summary>
        /// The rule is the same as on the delete page. Modules and plans need
        /// LibraryManageScriptModules, scripts need LibraryManageScripts, and any other type
        /// throws.
        /// </summary>
        void IPrivilegesValidator.ValidatePrivileges()
        {
            switch (this.ScriptId.ItemType)
            {
                case RaftItemType.Module:
                case RaftItemType.Plan:
                    UserContext.Current.ValidatePrivileges(new ScopedTask(BuildMasterSecuredTask.LibraryManageScriptModules, this.ScriptId.ApplicationId));
                    break;

                case RaftItemType.Script:
                    UserContext.Current.ValidatePrivileges(new ScopedTask(BuildMasterSecuredTask.LibraryManageScripts, this.ScriptId.ApplicationId));
                    break;

                default:
                    throw new InvalidOperationException();
            }
        }
    }
}
