using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.VariableFunctions;
using Privobex.BuildMaster.Extensibility.Variables;
using Privobex.ExecutionEngine;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Variables
{
    /// <summary>
    /// Basic variable evaluation context that allows for <b>application</b> and <b>deployment</b> variables.
    /// </summary>
    public sealed class LegacyVariableEvaluationContext : BuildMasterVariableEvaluationContext, ILegacyVariableEvaluationContext
    {
        /// <summary>
        /// Null unless a dictionary was supplied; when set it replaces the base lookup entirely.
        /// </summary>
        private Dictionary<string, string> variables;

        /// <summary>
        /// Initializes a new instance of the <see cref="LegacyVariableEvaluationContext"/> class.
        /// </summary>
        /// <param name="genericContext">The generic context.</param>
        public LegacyVariableEvaluationContext(IGenericBuildMasterContext genericContext)
            : this(genericContext, null)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="LegacyVariableEvaluationContext"/> class.
        /// </summary>
        /// <param name="genericContext">The generic context.</param>
        /// <param name="variablesToUseInsteadOfSearchingByContext">Optional dictionary of variables to use instead of searching in the database.</param>
        public LegacyVariableEvaluationContext(IGenericBuildMasterContext genericContext, IDictionary<string, string> variablesToUseInsteadOfSearchingByContext)
            : base(genericContext, null)
        {
            if (variablesToUseInsteadOfSearchingByContext != null)
                this.variables = new Dictionary<string, string>(variablesToUseInsteadOfSearchingByContext, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the generic BuildMaster context supplied to this instance.
        /// </summary>
        /// <remarks>
        /// This is used by legacy variable functions.
        /// </remarks>
        public IGenericBuildMasterContext GenericContext => (IGenericBuildMasterContext)this.BuildMasterContext;

        /// <summary>
        /// Returns an instance of the requested variable function.
        /// </summary>
        /// <param name="functionName">Name of the function to retrieve.</param>
        /// <returns>Instance of the requested function or null if not found.</returns>
        public VariableFunction GetFunction(string functionName)
        {
            // Functions are looked up as scalar names only.
            var cpt = base.GetFunction(new ExecutionEngine.RuntimeVariableName(functionName, ExecutionEngine.RuntimeValueType.Scalar));
            if (cpt == null)
                return null;

            // A new instance is created on each call, so callers never share function state. The
            // component type needs a public parameterless constructor.
            return (VariableFunction)Activator.CreateInstance(cpt.ComponentType);
        }
        /// <summary>
        /// Returns an instance of the requested variable function using the legacy alias.
        /// </summary>
        /// <param name="legacyFunctionAlias">Legacy alias of the function to retrieve.</param>
        /// <returns>Instance of the requested function or null if not found.</returns>
        public VariableFunction GetFunctionByAlias(string legacyFunctionAlias)
        {
            if (legacyFunctionAlias == null)
                throw new ArgumentNullException(nameof(legacyFunctionAlias));

            // If several functions declare the same alias, the first one returned by the extension
            // manager wins.
            var cpt = ExtensionsManager.GetComponentsByBaseClass<VariableFunction>()
                .Select(c => new { c, aliases = c.ComponentType.GetCustomAttributes<LegacyAliasAttribute>().Select(a => a.LegacyAlias) })
                .Where(a => a.aliases.Contains(legacyFunctionAlias, StringComparer.OrdinalIgnoreCase))
                .Select(a => a.c)
                .FirstOrDefault();
            if (cpt == null)
                return null;

            return (VariableFunction)Activator.CreateInstance(cpt.ComponentType);
        }
        public override RuntimeValue? TryGetVariableValue(ExecutionEngine.RuntimeVariableName variableName)
        {
            // Variables missing from the supplied dictionary are not looked up in the database. A
            // null value counts as undefined.
            if (this.variables == null)
                return base.TryGetVariableValue(variableName);

            var value = this.variables.GetValueOrDefault(variableName.Name);
            if (value == null)
                return default(RuntimeValue?);
            else
                return new RuntimeValue(value);
        }
        public string GetVariableValue(string variableName)
        {
            // A bare name gets a scalar prefix, so "Foo" is read as "$Foo". Names already starting
            // with $, @ or % keep their type, and blank names pass through to the parser
            // unchanged.
            if (!string.IsNullOrWhiteSpace(variableName) && variableName[0] != '$' && variableName[0] != '@' && variableName[0] != '%')
                variableName = '$' + variableName;

            var parsed = ExecutionEngine.RuntimeVariableName.TryParse(variableName);
            // An unparsable name gives null, the same as an undefined variable.
            if (parsed == null)
                return null;

            var raw = this.TryGetVariableValue(parsed);
            if (raw == null)
                return null;

            return raw.Value.AsString();
        }
    }
}
