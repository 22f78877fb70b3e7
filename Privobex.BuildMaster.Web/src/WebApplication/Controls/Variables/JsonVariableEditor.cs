/*
 * Edits all variables of one scope as a single JSON document. Initialize loads the scope's
 * variables, serializes them as a name-to-value dictionary and places the text in a code editor.
 * After a postback, GetVariableDifferences parses the edited text, reloads the same scope and
 * sorts names into added, updated and deleted sets for a caller to apply. Both methods query with
 * the environment, server role, server, group and application properties, so these must be set
 * before Initialize and left unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Newtonsoft.Json;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.Data;
using Privobex.ExecutionEngine;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.BuildMaster.Infrastructure;
using static Privobex.BuildMaster.Data.DB;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Variables
{
    internal sealed class JsonVariableEditor : Div
    {
        private const string DocLink = "<a target=\"_blank\" href=\"http://docs.example/support/documentation/buildmaster/reference/api/variables?utm_source=buildmaster&utm_medium=product&utm_content=variables&utm_campaign=buildmaster55\">Variables Management API documentation</a>.";

        /// <summary>
        /// Created in Initialize. GetVariableDifferences reads its text, so it needs Initialize to
        /// have run first.
        /// </summary>
        SimpleCodeEditor txtJson;
        public JsonVariableEditor()
        {
        }

        public int? ServerId { get; set; }
        public int? ServerRoleId { get; set; }
        public int? EnvironmentId { get; set; }
        public int? ApplicationId { get; set; }
        public int? ApplicationGroupId { get; set; }
        public int? DeployableId { get; set; }

        public VariableDifferences GetVariableDifferences()
        {
            var differences = new VariableDifferences();
            var db = new Context(false);
            var variables = db.Variables_GetVariablesForScope(EnvironmentId, ServerRoleId, ServerId, ApplicationGroupId, ApplicationId);

            // VariableDictionary compares keys case-insensitively, so "Foo" in the JSON matches a
            // stored variable named "foo".
            var model = JsonConvert.DeserializeObject<VariableDictionary>(this.txtJson.Text);

            foreach (var item in model)
            {
                // Each name gets a prefix by type before parsing: "%" for a map, "@" for a vector,
                // "$" otherwise; a vector named Items parses as "@Items". The result is discarded,
                // so this loop only runs Parse on every name before any comparison.
                RuntimeVariableName.Parse((item.Value.TypeCode == VariableValueType.Map ? "%" : item.Value.TypeCode == VariableValueType.Vector ? "@" : "$") + item.Key);
            }

            foreach (var e in variables)
            {
                // A stored variable whose entry comes back with a null Value is recorded as
                // deleted.
                var v = model.GetValueOrDefault(e.Variable_Name);

                if (v.Value == null)
                {
                    differences.Deleted.Add(e);
                }
                else if (v.Value != PrivobexLib.UTF8Encoding.GetString(e.Variable_Value) || (YNIndicator)v.Sensitive != e.Sensitive_Indicator)
                {
                    // Updated when the edited text differs from the stored bytes decoded as UTF-8,
                    // or the sensitive flag differs. The stored row is the key, so the caller
                    // keeps its identity.
                    differences.Updated[e] = v;
                }

                // Removing every stored name, matched case-insensitively, leaves only new names in
                // the model.
                model.Remove(e.Variable_Name);
            }

            foreach (var c in model)
            {
                // Whatever remains was never stored, so it counts as added. Added is itself a
                // VariableDictionary and stays case-insensitive.
                differences.Added[c.Key] = c.Value;
            }

            return differences;
        }
        protected override void Initialize()
        {
            base.Initialize();

            var db = new Context(false);
            var variables = db.Variables_GetVariablesForScope(EnvironmentId, ServerRoleId, ServerId, ApplicationGroupId, ApplicationId);

            // Keys are the variable names exactly as stored.
            var model = variables.Select(v => new
            {
                v.Variable_Name,
                JsonModel = new VariableValueJsonModel(v)
            }).ToDictionary(v => v.Variable_Name, v => v.JsonModel);

            // Indented JSON in json mode gives the user one readable object per variable.
            this.txtJson = new SimpleCodeEditor
            {
                Text = JsonConvert.SerializeObject(model, Formatting.Indented),
                Mode = "json",
                Width = Unit.Percentage(100),
                Height = 450
            };

            this.Controls.Add(new Div(this.txtJson));
        }

        public static LiteralHtml HelpText = new LiteralHtml("For information on the JSON format, visit the <a target=\"_blank\" href=\"http://docs.example/support/documentation/buildmaster/reference/api/variables?utm_source=buildmaster&utm_medium=product&utm_content=variables&utm_campaign=buildmaster55\">Variables Management API documentation</a>.");
    }
    /// <summary>
    /// Dictionary keyed by variable name with ordinal case-insensitive comparison, used both for
    /// parsing and for Added.
    /// </summary>
    internal sealed class VariableDictionary : Dictionary<string, VariableValueJsonModel>
    {
        public VariableDictionary() : base(StringComparer.OrdinalIgnoreCase)
        {            
        }
    }

    /// <summary>
    /// The three collections start empty and are filled only by GetVariableDifferences.
    /// </summary>
    internal sealed class VariableDifferences 
    {
        public IDictionary<string, VariableValueJsonModel> Added { get; }
        public IDictionary<Privobex.BuildMaster.Data.Tables.Variables, VariableValueJsonModel> Updated { get; }
        public IList<Privobex.BuildMaster.Data.Tables.Variables> Deleted { get; }

        public VariableDifferences()
        {
            this.Added = new VariableDictionary();
            this.Updated = new Dictionary<Privobex.BuildMaster.Data.Tables.Variables, VariableValueJsonModel>();
            this.Deleted = new List<Privobex.BuildMaster.Data.Tables.Variables>();
        }
    }
}
