/*
 * Lets a user edit all of one build's variables as a single JSON object in a modal dialog. On
 * load, the nested editor serializes the stored variables as indented JSON keyed by name. On Save,
 * the editor parses the edited text and compares it with the stored rows, sorting each name into
 * added, updated or deleted. The page then writes those three sets inside one database transaction
 * and closes the dialog. Any exception along this path is shown in an error box instead, and the
 * dialog stays open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Infrastructure;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.Variables;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Variables
{
    [ModalPage(Width = 720, Height = 600)]
    [CanonicalUrl("/variables/edit-build-json")]
    [AlternateUrl("/variables/edit-package-json")]
    [PageTitle("Edit JSON Build Variables")]
    internal sealed class EditJsonPackageVariablesPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        /// <summary>
        /// Bound from the query string under the same name that BuildUrl writes, and used by both
        /// the editor and the privilege check to find the build.
        /// </summary>
        [QueryStringArgument]
        public int PackageId { get; set; }

        protected override void CreateChildControls()
        {
            var ctlEditor = new JsonPackageVariableEditor { PackageId = this.PackageId };
            // Hidden until a save fails; the catch block makes it visible and appends the message.
            var ctlError = new InfoBox { Visible = false, BoxType = InfoBoxType.Error };

            var action = new PostBackButtonLink(
                "Save",
                () =>
                {
                    try
                    {
                        // Parsing and comparing happen before any connection is opened, so
                        // malformed JSON fails here without starting a transaction.
                        var differences = ctlEditor.GetVariableDifferences();

                        using (var context = new Context())
                        {
                            // CommitTransaction is reached only if every create, update and delete
                            // call succeeds, because any exception jumps straight to the catch
                            // block.
                            context.BeginTransaction();

                            foreach (var variable in differences.Added)
                            {
                                // Values are stored as UTF-8 bytes, the same encoding
                                // GetVariableDifferences uses to decode stored values for
                                // comparison.
                                context.Variables_CreateOrUpdateBuildVariable(this.PackageId, variable.Key, variable.Value.TypeCode, PrivobexLib.UTF8Encoding.GetBytes(variable.Value.Value), variable.Value.Sensitive, false);
                            }

                            foreach (var variable in differences.Updated)
                            {
                                // Updated is keyed by the stored row, so the name comes from that
                                // row while the type code, value and sensitive flag come from the
                                // edited JSON.
                                context.Variables_CreateOrUpdateBuildVariable(this.PackageId, variable.Key.Variable_Name, variable.Value.TypeCode, PrivobexLib.UTF8Encoding.GetBytes(variable.Value.Value), variable.Value.Sensitive, false);
                            }

                            foreach (var variable in differences.Deleted)
                            {
                                // Deleted holds stored rows whose name is missing from the edited
                                // JSON or whose entered value is null.
                                context.Variables_DeleteBuildVariable(this.PackageId, variable.Variable_Name);
                            }

                            context.CommitTransaction();
                        }
                        this.CloseModalWindow();
                    }
                    catch (Exception ex)
                    {
                        ctlError.Visible = true;
                        ctlError.Controls.Add(new P("There was an error saving the variables JSON: " + ex.Message));
                    }
                }
            );

            this.MainContent.Add(
                ctlError,
                new SlimFormField("Variable JSON:", ctlEditor)
                {
                    HelpText = JsonVariableEditor.HelpText
                },
                new ActionButtonContainer(
                    action,
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Denies access both when the build does not exist and when the user lacks the
        /// variable-management privilege for the build's application.
        /// </summary>
        public void ValidatePrivileges()
        {
            var package = DB.Builds_GetBuildById(this.PackageId);
            if (package == null)
            {
                // A missing build is reported as a denied task for the current user rather than as
                // a missing record.
                throw new SecuredTaskDeniedException(BuildMasterSecuredTask.BuildConfiguration_Variables_Manage, WebUserContext.UserInfo.Name);
            }

            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.BuildConfiguration_Variables_Manage, applicationId: package.Application_Id);
        }

        public static string BuildUrl(int packageId) => HttpArgumentProvider.BuildUrl<EditJsonPackageVariablesPage>(Arg("PackageId", packageId));

        /// <summary>
        /// Initialize must run before GetVariableDifferences, because Initialize creates the text
        /// box that the method reads.
        /// </summary>
        private sealed class JsonPackageVariableEditor : Div
        {
            private const string DocLink = "<a target=\"_blank\" href=\"http://docs.example/support/documentation/buildmaster/reference/api/variables?utm_source=buildmaster&utm_medium=product&utm_content=variables&utm_campaign=buildmaster55\">Variables Management API documentation</a>.";

            private SimpleCodeEditor txtJson;

            public int? PackageId { get; set; }

            public static LiteralHtml HelpText = new LiteralHtml("For information on the JSON format, visit the " + DocLink);

            public JsonPackageVariableEditor()
            {
            }

            /// <summary>
            /// Example: stored A="1", B="2", D="5"; entered A="1", B="3", C="4". A is equal and
            /// left out, B differs and goes to Updated, D is absent and goes to Deleted, and C is
            /// still left after the removals and goes to Added.
            /// </summary>
            public PackageVariableDifferences GetVariableDifferences()
            {
                var differences = new PackageVariableDifferences();

                // fetch the existing build variables, and deserialize the editor json into a proper object
                var existingVariables = DB.Variables_GetBuildVariables(this.PackageId);
                var enteredVariables = JsonConvert.DeserializeObject<VariableDictionary>(this.txtJson.Text);

                // iterate through the existing variables, determining which are to be deleted or updated
                foreach (var variable in existingVariables)
                {
                    var newValue = enteredVariables.GetValueOrDefault(variable.Variable_Name);
                    // A null Value counts as removal. Otherwise the stored bytes are decoded as
                    // UTF-8 and compared with the entered text, and the sensitive flag is cast to
                    // the stored indicator type. A difference in either puts the row in Updated.
                    if (newValue.Value == null)
                    {
                        // variable is not in the file, mark it for deletion
                        differences.Deleted.Add(variable);
                    }
                    else if (newValue.Value != PrivobexLib.UTF8Encoding.GetString(variable.Variable_Value) || ((YNIndicator)newValue.Sensitive) != variable.Sensitive_Indicator)
                    {
                        // variable is in the file and has changes, mark it for update
                        differences.Updated[variable] = newValue;
                    }

                    // remove the variable from the entered variables
                    enteredVariables.Remove(variable.Variable_Name);
                }

                // Every stored name was removed from enteredVariables in the loop above, including
                // unchanged ones, so only names with no stored row remain here.
                foreach (var variable in enteredVariables)
                {
                    // entered variables isn't empty, any variable still in this list
                    // was not in the existing variables, mark it for addition
                    differences.Added[variable.Key] = variable.Value;
                }

                return differences;
            }

            protected override void Initialize()
            {
                base.Initialize();

                // ToDictionary throws if two stored variables share a name. The rows are wrapped
                // in the same model type that VariableDictionary holds, so the text deserializes
                // back into that shape.
                var variableTable = DB.Variables_GetBuildVariables(PackageId).ToDictionary(v => v.Variable_Name, v => new VariableValueJsonModel(v));

                this.txtJson = new SimpleCodeEditor
                {
                    Text = JsonConvert.SerializeObject(variableTable, Newtonsoft.Json.Formatting.Indented),
                    Mode = "json",
                    Width = System.Web.UI.WebControls.Unit.Percentage(100),
                    Height = 450,
                };

                this.Controls.Add(new Div(this.txtJson));
            }
        }

        private sealed class PackageVariableDifferences
        {
            public IDictionary<string, VariableValueJsonModel> Added { get; }
            /// <summary>
            /// Keyed by the stored row so the write step can take the variable name from it.
            /// </summary>
            public IDictionary<Privobex.BuildMaster.Data.Tables.BuildVariables, VariableValueJsonModel> Updated { get; }
            public IList<Privobex.BuildMaster.Data.Tables.BuildVariables> Deleted { get; }
            public PackageVariableDifferences()
            {
                this.Added = new VariableDictionary();
                this.Updated = new Dictionary<Privobex.BuildMaster.Data.Tables.BuildVariables, VariableValueJsonModel>();
                this.Deleted = new List<Privobex.BuildMaster.Data.Tables.BuildVariables>();
            }
        }
    }
}
