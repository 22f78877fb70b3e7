/*
 * Renders a help page that lists variable functions for actions, tailored to an action type and an
 * application if the query string names them. The action type chooses the function scope, and its
 * display name and description attributes can replace the default title and text. If the
 * application is found, its variable support code narrows the listing. Without either argument,
 * the page shows a generic description and all variable support.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Extensibility.VariableFunctions;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Documentation;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Help
{
    [Tag("actions")]
    [PageTitle("Action Help")]
    [CanonicalUrl("/help/action")]
    internal sealed class ActionHelpPage : BuildMasterPage
    {
        private static readonly Lazy<FauxMasterPage> ActionHelpPageTemplate = new Lazy<FauxMasterPage>(() => FauxMasterPage.LoadResource(typeof(BuildMasterPage).Assembly, "ActionHelpPage.html"));

        [QualifiedTypeQueryStringArgument(IsOptional = true)]
        public Type ActionType { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }

        /// <summary>
        /// Both arguments default to null, which the page treats as absent, so calling BuildUrl()
        /// with no arguments links to the generic help.
        /// </summary>
        public static string BuildUrl(Type actionType = null, int? applicationId = null)
        {
            return BuildBaseUrl<ActionHelpPage>(
                PrivobexPageBase.Arg("ActionType", actionType),
                PrivobexPageBase.Arg("ApplicationId", applicationId)
            );
        }

        protected override void CreateChildControls()
        {
            // A null type, or a type deriving from AgentBasedActionBase or
            // DualAgentBasedActionBase, gets AnyAction, and every other type gets
            // AfterInitialization. IsSubclassOf returns false for a type compared with itself, so
            // passing AgentBasedActionBase itself gives AfterInitialization.
            VariableFunctionScope scope = this.ActionType == null
                || this.ActionType.IsSubclassOf(typeof(AgentBasedActionBase))
                || this.ActionType.IsSubclassOf(typeof(DualAgentBasedActionBase))
                ? VariableFunctionScope.AnyAction : VariableFunctionScope.AfterInitialization;

            string description = "This help serves as a quick reference when defining paths or using custom variables in your actions.";

            // Each attribute is checked on its own, so a type with a DisplayName but no
            // Description gets a custom title and keeps the generic description text.
            if (this.ActionType != null)
            {
                var displayName = this.ActionType.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName;
                if (displayName != null)
                    this.Title = displayName + " Action Help";

                var desc = this.ActionType.GetCustomAttribute<DescriptionAttribute>()?.Description;
                if (desc != null)
                    description = desc;
            }

            // This stays All when no ApplicationId is given, or when the lookup returns null, for
            // example when ApplicationId is 5 but no application 5 exists.
            string variableSupport = VariableSupportCodes.All;

            if(this.ApplicationId != null)
            {
                var application = DB.Applications_GetApplication(this.ApplicationId);
                if (application != null)
                    variableSupport = application.VariableSupport_Code;
            }

            this.MainContent.Add(
                new PageHeading
                {
                    Title = this.Title,
                    Description = description
                },
                new FunctionListing
                {
                    Scope = scope,
                    VariableSupportCode = variableSupport
                }
            );
        }
    }
}
