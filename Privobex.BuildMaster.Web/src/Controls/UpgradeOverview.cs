using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Licensing;
using Privobex.Web.Controls.SimpleHtml;
using static Privobex.BuildMaster.Data.Domains;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// Says that the installed licence does not include a feature (named by its upgrade code), and then hides
    /// or disables the controls that use it; shows nothing when the licence includes it.
    /// </summary>
    public class UpgradeOverview : Control
    {
        public string PlusFeatureCode { get; set; }
        /// <summary>The text of the warning; a general one when not set.</summary>
        public string WarningText { get; set; }
        /// <summary>Whether the warning shows whatever the licence says.</summary>
        public bool? OverriddenShowLicenseWarning { get; set; }
        public List<Control> ControlsToHide { get; } = new List<Control>();
        public List<Control> ControlsToDisable { get; } = new List<Control>();

        protected bool ShowLicenseWarning => this.OverriddenShowLicenseWarning ?? !IsLicensed(this.PlusFeatureCode);

        private static bool IsLicensed(string code)
        {
            var features = LicensingInformation.Instance;
            bool? licensed = code switch
            {
                UpgradeCodes.ChangeControls => features.ChangeControls,
                UpgradeCodes.ChangeScriptDeployer => features.ChangeScriptDeployer,
                UpgradeCodes.ConfigFileTemplates => features.ConfigFileTemplates,
                UpgradeCodes.ConfigFilesUnlimited => features.ConfigFilesUnlimited,
                UpgradeCodes.IssueTrackersUnlimited => features.IssueTrackersUnlimited,
                UpgradeCodes.PromotionRequirements => features.PromotionRequirements,
                UpgradeCodes.SourceControlUnlimited => features.SourceControlUnlimited,
                "env" => features.EnvironmentsUnlimited,
                "sg" => features.ServerGroups,
                _ => features.PlusFeatures
            };
            return licensed == true;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            if (!this.ShowLicenseWarning)
                return;

            foreach (var control in this.ControlsToHide)
                control.Visible = false;

            foreach (var control in this.ControlsToDisable)
            {
                if (control is WebControl webControl)
                    webControl.Enabled = false;
                else if (control is Element element)
                    element.Attributes["disabled"] = "disabled";
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (!this.ShowLicenseWarning)
                return;

            writer.Write("<div class=\"upgrade-overview\"><p>");
            writer.Write(HttpUtility.HtmlEncode(this.WarningText ?? "The current license does not include this feature."));
            writer.Write("</p><p><a href=\"/administration/licensing\">Licensing</a></p></div>");
        }
    }
}
