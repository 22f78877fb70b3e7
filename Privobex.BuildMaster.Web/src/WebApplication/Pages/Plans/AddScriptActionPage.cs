/*
 * Shows a modal list of stored scripts of one script type, where each entry opens the action
 * editor for the matching script-running action. CreateChildControls first resolves the script
 * type from the ScriptTypeCode query argument. It then finds the action whose base type is
 * ExecuteScriptActionBase<T> with T equal to that script type. Finally it builds the pick list
 * from DB.Scripts_GetScripts, filtered by the same code.
 */
using System;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Extensibility.Actions.Scripting;
using Privobex.BuildMaster.Extensibility.Scripting;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Documentation;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    [CanonicalUrl("/plans/add-script")]
    [PageTitle("Add Script")]
    [Tag("actions")]
    [Tag("script-repository")]
    [ModalPage(MinimumWidth = 600, MinimumHeight = 400)]
    internal sealed class AddScriptActionPage : PlanActionGroupPageBase
    {
        [QueryStringArgument]
        public string ScriptTypeCode { get; set; }

        public static string BuildUrl(int planActionGroupId, string scriptTypeCode)
        {
            return BuildBaseUrl<AddScriptActionPage>(
                Arg("PlanActionGroupId", planActionGroupId),
                Arg("ScriptTypeCode", scriptTypeCode)
            );
        }

        protected override void CreateChildControls()
        {
            // Matching is case-insensitive, so "ps" and "PS" resolve to the same script type;
            // First throws if no registered component has the code, and the page then fails to
            // render.
            var scriptType = ExtensionsManager.GetComponentsByBaseClass<ScriptTypeBase>()
                .First(s => s.ComponentType != null && string.Equals(ScriptTypeBase.GetScriptTypeCode(s.ComponentType), this.ScriptTypeCode, StringComparison.OrdinalIgnoreCase));

            // Walks each action's base-type chain for a closed ExecuteScriptActionBase<T>; T must
            // equal the script type exactly, since a subclass of it would not match. If several
            // actions qualify, the first in extension order wins; if none does, First throws.
            var scriptAction = ExtensionsManager.GetComponentsByBaseClass<ActionBase>()
                .Where(a => a.ComponentType != null)
                .Select(a => new
                {
                    Action = a,
                    BaseType = a.ComponentType.GetBaseTypes().FirstOrDefault(
                        t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ExecuteScriptActionBase<>)
                        )
                })
                .Where(a => a.BaseType != null && a.BaseType.GetGenericArguments()[0] == scriptType.ComponentType)
                .Select(a => a.Action)
                .First();

            // Each row's link carries this page's PlanActionGroupId, the action type resolved
            // above and the row's Script_Id, so the editor opens with that script already chosen.
            this.MainContent.Add(
                ItemPickList.Create(
                    DB.Scripts_GetScripts(ScriptTypeCode, Data.Domains.YN.No),
                    s => s.Script_Name,
                    s => s.Description_Text,
                    s => EditActionPage.BuildUrl(this.PlanActionGroupId, scriptAction.ComponentType, null, null, null, s.Script_Id)
                ),
                new ActionButtonContainer(
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
