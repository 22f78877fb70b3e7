using System;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Configurers.Extension;
using Privobex.BuildMaster.GeneralExecutions;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Extensibility;

namespace Privobex.BuildMaster.Extensibility.ManualExecutions
{
    /// <summary>
    /// Looks for the legacy features whose data this server holds (deployment plans, providers, change controls, older
    /// system variables, extension configuration profiles) and stores what it finds in the
    /// legacy settings, with this run as the last detection run; a feature it does not check keeps
    /// no finding, and the dashboard shows it as unknown.
    /// </summary>
    public sealed class LegacyFeatureDetectionExecution : GeneralExecution
    {
        public override Task ExecuteAsync(IGeneralExecutionContext context)
        {
            BuildMasterConfig.Legacy.DeploymentPlans = Detect(context, "Legacy deployment plans", () => DB.Plans_GetDeploymentPlans(YNIndicator.Yes).DeploymentPlans.Count);
            BuildMasterConfig.Legacy.SourceControlProviders = Detect(context, "Source control providers", () => DB.Providers_GetProviders(Domains.ProviderTypes.SourceControl).Count);
            BuildMasterConfig.Legacy.IssueTrackingProviders = Detect(context, "Issue tracking providers", () => DB.Providers_GetProviders(Domains.ProviderTypes.IssueTracking).Count);
            BuildMasterConfig.Legacy.Variables = Detect(context, "Legacy (non-template) variables", () => DB.Variables_GetVariableDefinitions().Count);
            BuildMasterConfig.Legacy.ChangeControls = Detect(context, "Change controls", () => DB.ChangeControls_GetChangeControls(null, null, null, null).ChangeControls_Extended.Count);
            BuildMasterConfig.Legacy.ExtensionConfigurations = Detect(
                context,
                "Extension configuration profiles",
                () => ExtensionsManager.GetAllComponents()
                    .Where(c => c.ComponentBaseType == typeof(ExtensionConfigurerBase))
                    .Sum(c => DB.ExtensionConfiguration_GetConfigurations(c.ComponentTypeNameAndAssembly).Count)
            );

            BuildMasterConfig.Legacy.LastExecutionId = context.ExecutionId;
            return Task.CompletedTask;
        }

        private static bool Detect(IGeneralExecutionContext context, string feature, Func<int> count)
        {
            int found = count();
            if (found > 0)
                context.Log.LogWarning($"{feature}: {found} in use.");
            else
                context.Log.LogInformation($"{feature}: none.");
            return found > 0;
        }
    }
}
