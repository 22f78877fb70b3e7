using System;
using System.Linq;
using System.Reflection;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.VariableFunctions;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;
using Privobex.Web.Controls.SimpleHtml;
using static Privobex.BuildMaster.Data.Domains;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    /// <summary>
    /// Lists the variable functions of the loaded extensions in the syntaxes of a variable support code
    /// ($Alias for the newer one, %ALIAS% for the legacy one), with where in an action they are used.
    /// </summary>
    internal sealed class FunctionListing : Div
    {
        public VariableFunctionScope Scope { get; set; }
        public string VariableSupportCode { get; set; } = VariableSupportCodes.All;

        protected override void Initialize()
        {
            bool showNew = this.VariableSupportCode != VariableSupportCodes.Legacy;
            bool showLegacy = this.VariableSupportCode != VariableSupportCodes.New;

            var functions = from c in ExtensionsManager.GetComponentsByBaseClass<VariableFunction>()
                            let alias = c.ComponentType.GetCustomAttributes<ScriptAliasAttribute>().FirstOrDefault(a => !a.Obsolete)
                            let legacy = c.ComponentType.GetCustomAttributes<LegacyAliasAttribute>().Select(a => "%" + a.LegacyAlias.ToUpperInvariant() + "%")
                            let names = (showNew && alias != null ? new[] { "$" + alias.Alias } : new string[0]).Concat(showLegacy ? legacy : new string[0]).ToList()
                            where names.Count > 0
                            orderby names[0]
                            select new Tr(new Td(string.Join(", ", names)), new Td(c.Description ?? string.Empty));

            this.Add(
                new H2("Functions"),
                new P(this.Scope == VariableFunctionScope.AnyAction
                    ? "These functions may be used in any property of the action."
                    : "These functions are evaluated once the action has been initialized."),
                new Table(new Tr(new Th("Function"), new Th("Description")), functions) { Class = "function-listing" }
            );
        }
    }
}
