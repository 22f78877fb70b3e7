/*
 * Lists an application's deprecated template variables on a settings tab, below a warning that
 * points to release templates. The nested div loads all variable declarations for the application
 * and folds Promotion scope into Execution. It then group-joins them against the Release, Build
 * and Execution scopes to build three titled sections. Each row's type name comes from
 * deserializing its stored configuration, and sensitive defaults are masked. The edit, delete and
 * create links open modals and name the div as the control to update when they close.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Variables;
using Privobex.BuildMaster.Web.Controls;
using static Privobex.BuildMaster.Web.WebApplication.Controls.ApplicationSettingsTabs;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Documentation;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ReleaseTemplates;
using ReleaseTemplatesOverviewPage = Privobex.BuildMaster.Web.WebApplication.Pages.ReleaseTemplates.ReleaseTemplatesOverviewPage;
using Privobex.ComponentModel;
using Privobex.Web.Controls.ButtonLinks;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Variables
{
    /// <summary>
    /// Read-only listing of deprecated variable templates, grouped into Release, Build and
    /// Deployment sections, with links to edit, delete and create them.
    /// </summary>
    [Tag("variables")]
    [ApplicationCanonicalUrl("/variables")]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ApplicationSettings)]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.Settings)]
    [PageTitle("Template Variables")]
    internal sealed class VariablesOverviewPage : ApplicationSettingsPageBase
    {
        /// <summary>
        /// Gives the URL of this page for the given application id, so other pages can link here.
        /// </summary>
        public static string BuildUrl(int applicationId)
        {
            return BuildBaseUrl<VariablesOverviewPage>(applicationId);
        }

        protected override SelectedTab Tab
        {
            // Marks the legacy template variables tab as the selected one in the shared
            // application settings tabs.
            get { return SelectedTab.LegacyTemplateVariables; }
        }

        /// <summary>
        /// Adds the deprecation warning first and the variable listing after it, so the warning
        /// always sits above the sections.
        /// </summary>
        protected override void CreateContentControls(ControlCollection container)
        {
            // The release templates link is built from the same application id as this page, so it
            // stays within the current application.
            container.Add(
                new InfoBox(InfoBoxType.Warning,
                    new P(
                        "As of BuildMaster 5.3,",
                        new I("Template Variables"),
                        " are deprecated. The functionality has been replaced by ",
                        new B(new A(ReleaseTemplatesOverviewPage.BuildUrl(base.ApplicationId), "Release Templates")),
                        ". "
                    ),
                    new P(
                        "Please see ",
                        new A("http://www.vendor.example/support/kb/1128/legacy-configuration-and-release-variables?utm_source=buildmaster&utm_medium=variables&utm_campaign=bminternal53", "KB#1128 Legacy Configuration and Release Variables"),
                        " for more information."
                    )),
                new ApplicationVariableTemplateOverview(base.ApplicationId)
            );
        }

        /// <summary>
        /// Builds its whole content in the constructor, so creating the control is enough to query
        /// the database and lay out the sections.
        /// </summary>
        private sealed class ApplicationVariableTemplateOverview : Div
        {
            /// <summary>
            /// The application id is used for the declaration query, the edit links and the create
            /// link, so all of them point at the same application.
            /// </summary>
            public ApplicationVariableTemplateOverview(int applicationId)
            {
                // Gives the div an id; the edit, delete and create links below all pass this div
                // as UpdateOnClose.
                this.IsIdRequired = true;

                // Promotion is folded into Execution here so both scopes land in the single
                // Deployment section built below.
                var vars = from d in DB.Variables_GetVariableDeclarations(null, applicationId)
                           select new { ConflatedScope = ConflateScopes(d.Scope_Code), Data = d };
                // The group join over a fixed scope array always yields exactly three sections in
                // this order, even when a scope has no declarations; scopes outside the array are
                // not shown.
                var groups =
                    from s in new[] { VariableScope.Release, VariableScope.Build, VariableScope.Execution }
                    join d in vars on s equals d.ConflatedScope into g
                    select new
                    {
                        // Because s comes from the fixed scope array, only the Execution section,
                        // headed "Deployment", gets a true ShowPipelineStage and so shows the
                        // Stage column.
                        Scope = s,
                        ScopeName = GetScopeName(s),
                        ShowPipelineStage = s == VariableScope.Execution || s == VariableScope.Promotion,
                        Variables = (from v in g
                                     select new
                                     {
                                         // The friendly name deserializes each declaration's
                                         // configuration once per row, and a sensitive declaration
                                         // shows a fixed mask in place of its stored default.
                                         FriendlyName = GetVariableTypeFriendlyName(v.Data),
                                         DefaultValue = v.Data.Sensitive_Indicator ? "XXXXX" : v.Data.DefaultValue_Text,
                                         v.Data
                                     }).ToList()
                    };

                // Each section shows its table only when it has rows, and the empty-scope message
                // otherwise, so exactly one of the two is visible.
                foreach (var group in groups)
                {
                    // Each scope becomes one titled container whose heading is the scope name,
                    // holding both the table and the empty-scope paragraph with their visibility
                    // switched.
                    this.Controls.Add(
                        new TitledContainer(
                            new TitledContainerHeading(group.ScopeName),
                            new StyledTable(
                                new StyledTableHeaderRow(
                                    new StyledTableHeaderCell("Name") { Style = "width: 25%" },
                                    new StyledTableHeaderCell("Stage") { Visible = group.ShowPipelineStage },
                                    new StyledTableHeaderCell("Type") { Style = "width: 25%" },
                                    new StyledTableHeaderCell("Default Value") { Style = "width: 25%" },
                                    new StyledTableHeaderCell("")),
                                from v in @group.Variables select new StyledTableRow(
                                    new ModalHyperLink(EditVariablePage.BuildUrl(applicationId, v.Data.VariableDeclaration_Id), v.Data.Variable_Name)
                                    {
                                        UpdateOnClose = this
                                    },
                                    new StyledTableCell(v.Data.Scoped_PipelineStage_Name) { Visible = @group.ShowPipelineStage },
                                    v.FriendlyName,
                                    v.DefaultValue ?? (object)new I("(no default)"),
                                    new ActionButtonContainer(
                                        new ModalHyperLink(DeleteVariablePage.BuildUrl(v.Data.VariableDeclaration_Id), "delete") { UpdateOnClose = this }
                                    )
                                )
                            ) { Visible = group.Variables.Count > 0 },
                            new P("There are no configuration variable templates to display at this scope.") { Visible = group.Variables.Count == 0 }
                        )
                    );
                }

                // New templates are always created at Build scope from this page.
                this.Controls.Add(
                    new ActionButtonContainer(
                        new OpenModalButtonLink
                        {
                            Href = CreateVariablePage.BuildUrl(VariableScope.Build, applicationId),
                            InnerText = "Create Variable Template",
                            UpdateOnClose = this,
                            ModalWidth = 650,
                            ModalHeight = 500
                        }
                    )
                );
            }

            /// <summary>
            /// Promotion and Execution share the heading "Deployment" so the conflated section has
            /// one name.
            /// </summary>
            private static string GetScopeName(string code)
            {
                // Example: the code for Promotion or Execution yields "Deployment", while the
                // Build code falls through to the name that VariableScope.GetName gives for it.
                if (code == VariableScope.Promotion || code == VariableScope.Execution)
                    return "Deployment";
                else
                    return VariableScope.GetName(code);
            }
            /// <summary>
            /// Used before grouping, so the join compares the conflated code with the scope array
            /// rather than the stored one.
            /// </summary>
            private static string ConflateScopes(string code)
            {
                // Example: a declaration stored at Promotion scope is given the Execution code
                // here and so appears in the Deployment section; every other code passes through
                // unchanged.
                if (code == VariableScope.Promotion)
                    return VariableScope.Execution;
                else
                    return code;
            }
            /// <summary>
            /// Returns "Error" when the stored configuration cannot be deserialized, so one bad row
            /// does not break the whole listing.
            /// </summary>
            private static string GetVariableTypeFriendlyName(VariableDeclarations decl)
            {
                // Declared outside the try so the attribute lookup after the catch can use the
                // deserialized object.
                VariableBase vb = null;

                try
                {
                    // A configuration that deserializes to something other than VariableBase fails
                    // the cast inside the try, so it also ends in "Error".
                    vb = (VariableBase)Persistence.DeserializeFromPersistedObjectXml(decl.Variable_Configuration);
                }
                catch
                {
                    // The bare catch handles exceptions of any type thrown by deserialization or
                    // the cast in the same way.
                    return "Error";
                }

                // Prefers the type's DisplayName attribute and falls back to the object's ToString
                // when the attribute is absent.
                var displayProp = vb.GetType().GetCustomAttribute<DisplayNameAttribute>();
                // Example: a type marked with DisplayName("Text") shows "Text", while an unmarked
                // type shows whatever its ToString override returns.
                if (displayProp == null)
                    return vb.ToString();
                else
                    return displayProp.DisplayName;
            }
        }
    }
}
