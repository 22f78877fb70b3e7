/*
 * A page control for legacy deployment plans that declares the scripts and stylesheet its editor
 * needs and gives a display name for its plan. It also holds the plan, workflow and application
 * identifiers that a caller sets on it.
 */
using System;
using System.Collections.Generic;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Web.WebApplication.Pages.Plans;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.ClientResources;
using Tables = Privobex.BuildMaster.Data.Tables;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.DeploymentPlans
{
    internal sealed class LegacyPlanEditor : Div
    {
        private DB.Outputs.Plans_GetDeploymentPlan planInfo;
        private Tables.DeploymentPlans plan;

        public int DeploymentPlanId { get; set; }

        public int? ApplicationId { get; set; }
        public int? WorkflowId { get; set; }
        public int? WorkflowStepSequence { get; set; }

        #region Control Members

        /// <summary>
        /// This is an iterator, so each resource is produced only as the caller enumerates, in the
        /// order listed.
        /// </summary>
        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return WebResources.dp_util_js;
            yield return WebResources.knockout_sortable_js;
            yield return PrivobexLibWebCR.inedojq_frameddialog;
            yield return WebResources.Uninclused.jquery_cookie;
            yield return WebResources.buildmaster.deploymentplans_css;
        }

        #endregion

        /// <summary>
        /// Falls back to a fixed placeholder when the plan has no name. It dereferences this.plan,
        /// so the plan must be assigned first or a NullReferenceException is thrown.
        /// </summary>
        private string GetPlanName()
        {
            if (this.plan.DeploymentPlan_Name != null)
                return this.plan.DeploymentPlan_Name;
            else
                return "(unknown step)";
        }
    }
}
