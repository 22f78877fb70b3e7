/*
 * Shows the latest stored text of one script in a code editor inside a modal, and on Save stores
 * the edited text as a new version. If the script is flagged for auto-sync, it then finds a
 * registered script type for the script's type code, reads metadata from the new text, and brings
 * the stored description and parameter list into line with it. The new version is written before
 * any of that sync work runs. Any exception from the sync is swallowed, so the version is kept and
 * the modal still closes.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Scripts
{
    [ModalPage]
    [CanonicalUrl("/administration/legacy-scripts/edit-version")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ScriptsManage)]
    [Tag("script-repository")]
    internal sealed class EditScriptVersionPage : BuildMasterPage
    {
        /// <summary>
        /// Bound from the query string. Both the page build and the Save handler use it to address
        /// the script.
        /// </summary>
        [QueryStringArgument]
        public int ScriptId { get; set; }

        /// <summary>
        /// Produces this page's URL with the script id as its only query argument.
        /// </summary>
        public static string BuildUrl(int scriptId) => HttpArgumentProvider.BuildUrl<EditScriptVersionPage>(Arg("ScriptId", scriptId));

        protected override void CreateChildControls()
        {
            // First() throws if the lookup returns no extended row, so an unknown id fails here
            // before any control is built.
            var scriptInfo = DB.Scripts_GetScript(this.ScriptId);
            var script = scriptInfo.Scripts_Extended.First();

            this.Title = "Edit " + script.Script_Name;

            // When the script has no stored version yet, the editor starts empty instead of
            // failing on null bytes. The editor mode is set from the script's type code.
            var txtScript = new CodeTextBox
            {
                Mode = script.ScriptType_Code,
                Text = script.LatestVersion_Bytes != null ? Encoding.UTF8.GetString(script.LatestVersion_Bytes) : string.Empty,
                Width = Unit.Percentage(100),
                Height = 415
            };

            var btnSave = new Privobex.Web.Controls.ButtonLinks.PostBackButtonLink
            {
                InnerText = "Save",
            };
            // The handler uses the script and scriptInfo rows read in CreateChildControls.
            // Description and parameter comparisons below are made against those values.
            btnSave.Click += (s, e) =>
            {
                // Saves the editor text as UTF-8 bytes in a new version. This runs first, so a
                // failure in the metadata sync below cannot lose the edit.
                DB.Scripts_CreateVersion(null, this.ScriptId, Encoding.UTF8.GetBytes(txtScript.Text));

                if (script.AutoSync_Indicator == YN.Yes)
                {
                    // Each script-type component gets a code: ShellScriptType maps to "sh", and
                    // every other component maps to "powershell". The first component whose code
                    // equals the script's type code (ignoring case) is chosen. For example, a
                    // script of type "PowerShell" picks the first non-shell component. A type code
                    // matching neither leaves component null, and the sync is skipped.
                    var component = ExtensionsManager.GetComponentsByBaseClass<Privobex.BuildMaster.Extensibility.Scripting.ScriptTypeBase>()
                        .Select(
                            c => new
                            {
                                c,
                                scriptTypeCode = (c.ComponentType == typeof(Privobex.BuildMaster.Extensibility.ScriptTypes.ShellScriptType)) ? "sh" : "powershell"
                            })
                        .Where(a => string.Equals(a.scriptTypeCode, script.ScriptType_Code, StringComparison.OrdinalIgnoreCase))
                        .Select(a => a.c)
                        .FirstOrDefault();

                    if (component != null)
                    {
                        try
                        {
                            // The `as` cast yields null for a type that does not implement the
                            // metadata reader, and that also skips the sync. An exception from
                            // CreateInstance is caught by the empty catch below.
                            var scriptTypeInstance = Activator.CreateInstance(component.ComponentType) as Privobex.BuildMaster.Extensibility.Scripting.IScriptMetadataReader;
                            if (scriptTypeInstance != null)
                            {
                                // Parses the text just submitted, not the version loaded when the
                                // page was built.
                                var meta = scriptTypeInstance.GetScriptMetadata(new System.IO.StringReader(txtScript.Text));
                                if (meta != null)
                                {
                                    // Only the description changes; name, type, active and
                                    // auto-sync flags are passed back as they were. A null scraped
                                    // description leaves the stored one alone.
                                    if (meta.Description != null && meta.Description != script.Description_Text)
                                        DB.Scripts_CreateOrUpdateScript(script.Script_Id, script.Script_Name, meta.Description, script.ScriptType_Code, script.Active_Indicator, script.AutoSync_Indicator);

                                    // A null parameter list leaves stored parameters untouched. An
                                    // empty list deletes them all, because Except then returns
                                    // every existing name.
                                    if (meta.Parameters != null)
                                    {
                                        // delete parameters that don't exist in the new metadata
                                        foreach (var toDelete in scriptInfo.ScriptParameters.Select(p => p.Parameter_Name).Except(meta.Parameters.Select(p => p.Name), StringComparer.OrdinalIgnoreCase))
                                            DB.Scripts_DeleteParameter(script.Script_Id, toDelete);

                                        // add or update parameters, falling back to current values where the metadata has none
                                        var joined = meta.Parameters.GroupJoin(
                                            scriptInfo.ScriptParameters,
                                            p => p.Name,
                                            p => p.Parameter_Name,
                                            (p1, p2) => new { Scraped = p1, Current = p2.FirstOrDefault() },
                                            StringComparer.OrdinalIgnoreCase
                                        );

                                        // A parameter that exists only in the metadata takes its
                                        // scraped values as they are. For one already stored, each
                                        // null scraped field falls back to the stored value. For
                                        // example, scraped "Target" with no description keeps its
                                        // stored description "deploy target".
                                        foreach (var pair in joined.Select(g => g.Current == null 
                                            ? new
                                            {
                                                Name = g.Scraped.Name,
                                                Description = g.Scraped.Description,
                                                DefaultValue = g.Scraped.DefaultValue,
                                                InputTypeCode = g.Scraped.InputTypeCode
                                            }
                                            : new
                                            {
                                                Name = g.Scraped.Name,
                                                Description = g.Scraped.Description ?? g.Current.Description_Text,
                                                DefaultValue = g.Scraped.DefaultValue ?? g.Current.DefaultValue_Text,
                                                InputTypeCode = g.Scraped.InputTypeCode ?? g.Current.ParameterType_Code
                                            })
                                        )
                                        {
                                            // When neither the metadata nor the stored row gives
                                            // an input type, the parameter is saved as Standard.
                                            DB.Scripts_CreateOrUpdateParameter(script.Script_Id, pair.Name, pair.InputTypeCode ?? ScriptParameterTypes.Standard, pair.DefaultValue, pair.Description);
                                        }
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                }

                // Reached whether the sync ran, was skipped or threw.
                this.CloseModalWindow(true);
            };

            this.MainContent.Add(
                new Div(txtScript) { Style = "border: 1px solid #777;" },
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
