/*
 * Shows a modal list of the stored scripts of one script type, so that one can be picked to add as
 * an action to a plan action group. It finds the script type extension by its code, then the
 * action extension whose base class is ExecuteScriptActionBase closed over that script type's
 * component. Each listed script links on to the server selection page, carrying the group id, that
 * action type and the script id.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Extensibility.Actions.Scripting;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Extensibility.Scripting;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Plans;
using Privobex.BuildMaster.Web.Resources;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans
{
    [SecuredTaskRequired(SecuredTask.EditPlan)]
    [ModalPage]
    [PageTitle("Add Script")]
    [ApplicationCanonicalUrl("/plans/add-script")]
    [Tag("actions")]
    internal sealed class AddScriptActionPage : ApplicationPageBase
    {
        [QueryStringArgument]
        public int PlanActionGroupId { get; set; }
        [QueryStringArgument]
        public string ScriptTypeCode { get; set; }

        public override ResourceVersion TargetClientResourceVersion
        {
            get { return PrivobexLibCR.Versions.jq171; }
        }

        public static string BuildUrl(int applicationId, int planActionGroupId, string scriptTypeCode)
        {
            return BuildBaseUrl<AddScriptActionPage>(applicationId, Arg("PlanActionGroupId", planActionGroupId), Arg("ScriptTypeCode", scriptTypeCode));
        }

        protected override void CreateChildControls()
        {
            // Components without a loaded type are skipped, and the code is compared ignoring
            // case; First throws when no script type matches.
            var scriptType = (from s in ExtensionsManager.GetComponentsByProperties<ScriptTypePropertiesAttribute>()
                              where s.ComponentType != null && string.Equals(s.Properties.ScriptTypeCode, this.ScriptTypeCode, StringComparison.OrdinalIgnoreCase)
                              select s).First();

            // For each action, searches its base types for ExecuteScriptActionBase<T> and keeps
            // the first action whose T is the script type's component type. For example, an action
            // deriving from ExecuteScriptActionBase<X> is chosen when the script type's component
            // is X. First throws when no action matches.
            var scriptAction = (from a in from a in ExtensionsManager.GetComponentsByProperties<ActionPropertiesAttribute>()
                                                   where a.ComponentType != null
                                                   select new { Action = a, BaseType = Util.Reflection.GetBaseTypes(a.ComponentType).FirstOrDefault(t=>t.IsGenericType && t.GetGenericTypeDefinition()==typeof(ExecuteScriptActionBase<>))}
                                                   where a.BaseType != null && a.BaseType.GetGenericArguments()[0] == scriptType.ComponentType
                                                   select a.Action).First();

            // Each entry shows the script's name and description and links to server selection
            // with the resolved action type, so choosing a script continues the add flow there.
            this.MainContent.Add(
                ItemPickList.Create(
                    StoredProcs.Scripts_GetScripts(this.ScriptTypeCode, Data.Domains.YN.No).Execute(),
                    s => s.Script_Name,
                    s => s.Description_Text,
                    s =>  SelectServerModalPage.BuildUrl(this.ApplicationId, this.PlanActionGroupId, scriptAction.ComponentType, scriptId: s.Script_Id)
                ),
                new ActionButtonContainer(new CloseModalButtonLink())
            );
        }
    }
}
