/*
 * Maps variable names to custom value renderers and turns variable values into display controls
 * with help text. CreateForApplication keeps the renderer rows that apply to one application,
 * ordered most specific first, and Create keeps the first renderer for each name. EvaluateAsync
 * hides sensitive values, shows values without a renderer unchanged, and otherwise evaluates the
 * renderer expression with the value bound to a variable named Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Variables;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Variables;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Variables
{
    public sealed class VariableValueRenderers
    {
        private readonly IDictionary<RuntimeVariableName, VariableValueRenderer> renderers;
        private VariableValueRenderers(IDictionary<RuntimeVariableName, VariableValueRenderer> renderers)
        {
            this.renderers = renderers;
        }

        public static VariableValueRenderers Create(IEnumerable<VariableValueRenderer> renderers)
        {
            if (renderers == null)
                throw new ArgumentNullException(nameof(renderers));

            var dictionary = new Dictionary<RuntimeVariableName, VariableValueRenderer>();

            // On a duplicate name the first renderer wins and later ones are skipped, so the input
            // order sets precedence.
            foreach (var renderer in renderers)
            {
                if (!dictionary.ContainsKey(renderer.VariableName))
                    dictionary.Add(renderer.VariableName, renderer);
            }

            return new VariableValueRenderers(dictionary);
        }

        public static VariableValueRenderers CreateForApplication(ApplicationId applicationId)
        {
            return CreateForApplication(ApplicationCache.GetApplication(applicationId));
        }
        public static VariableValueRenderers CreateForApplication(Applications_Extended application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application));

            var context = new Data.DB.Context(false);
            var vvrs = context.VariableValueRenderers_GetVariableValueRenderers();
            var appGroups = new ApplicationGroupChain(context.ApplicationGroups_GetApplicationGroups());

            // A row applies when it names no application or names this one, and when it names no
            // group or the application has a group and IsDescendantOfGroup(row group, application
            // group) holds. Rows with names that fail to parse are dropped. The stable ordering
            // ranks application rows 0, group rows 1 and global rows 2, so if an application row
            // and a global row both name $Foo, Create keeps the application one.
            return VariableValueRenderers.Create(
                from r in vvrs
                where !r.Application_Id.HasValue || r.Application_Id == application.Application_Id
                where !r.ApplicationGroup_Id.HasValue || application.ApplicationGroup_Id != null && appGroups.IsDescendantOfGroup(r.ApplicationGroup_Id.Value, application.ApplicationGroup_Id.Value)
                let name = RuntimeVariableName.TryParse(r.Variable_Name)
                where name != null
                orderby r.Application_Id != null ? 0 : (r.ApplicationGroup_Id != null ? 1 : 2)
                select new VariableValueRenderer(name, r)
            );
        }

        public IEnumerable<VariableValueRenderer> Renderers => this.renderers.Values;

        public async ValueTask<IReadOnlyList<Result>> EvaluateAsync<TVar>(IBuildMasterContext bmContext, IReadOnlyList<TVar> variables)
            where TVar : IVariableData
        {
            if (variables.Count == 0)
                return new Result[0];

            var results = new List<Result>(variables.Count);
            // Values are evaluated one at a time in input order, so results[i] matches
            // variables[i].
            foreach (var v in variables)
                results.Add(await this.EvaluateAsync(bmContext, v).ConfigureAwait(false));

            return results;
        }
        public ValueTask<Result> EvaluateAsync(IBuildMasterContext bmContext, IVariableData v)
        {
            // Prefixes the name with its type's sigil and decodes the stored bytes as UTF-8; for
            // example, a Scalar named Foo becomes $Foo and a Vector named Foo becomes @Foo.
            return EvaluateAsync(
                bmContext,
                RuntimeVariableName.Parse(TypeCodeToPrefix(v.ValueType_Code) + v.Variable_Name),
                PrivobexLib.UTF8Encoding.GetString(v.Variable_Value),
                (bool)v.Sensitive_Indicator
            );
        }
        public ValueTask<Result> EvaluateAsync(IBuildMasterContext bmContext, BuildMasterVariable v)
        {
            return EvaluateAsync(bmContext, v.Name, v.UnprocessedValue, v.Sensitive);
        }

        private async ValueTask<Result> EvaluateAsync(IBuildMasterContext bmContext, RuntimeVariableName name, string value, bool sensitive)
        {
            // This check runs first, so a sensitive value never reaches a renderer or the help
            // text.
            if (sensitive)
                return new Result(
                    new I("(hidden)"),
                    "This variable is marked sensitive, therefore its value is hidden from overview pages."
                );

            // Values without a renderer pass encoded: true, while rendered output below passes
            // false and the raw value moves into the help text.
            if (!this.renderers.TryGetValue(name, out var renderer))
                return new Result(new LiteralHtml(value, encoded: true), null);

            try
            {
                // The context adds a single variable, Value, holding the raw string at deployment
                // scope for the expression to use.
                var context = new BuildMasterVariableEvaluationContext(bmContext, new[] { new BuildMasterVariable("Value", value, BuildMasterVariableScope.Deployment, false) });
                var result = await ProcessedString.Parse(renderer.RenderExpression).EvaluateValueAsync(context);
                return new Result(new LiteralHtml(result.ToString(), encoded: false), "This variable has a custom value renderer, the original value is: " + value);
            }
            catch (Exception ex)
            {
                // A parse or evaluation error becomes a warning block with the raw value and the
                // error message, so one faulty renderer does not fail the whole list.
                return new Result(new InfoBlock(value) { BlockType = Privobex.Web.Controls.InfoBlockType.Warning, Solid = false }, "There was an error rendering this variable's value: " + ex.Message);
            }
        }

        /// <summary>
        /// Any other code, null included, maps to '%'.
        /// </summary>
        private static char TypeCodeToPrefix(string code)
        {
            switch (code)
            {
                case Data.Domains.VariableValueType.Scalar:
                    return '$';
                case Data.Domains.VariableValueType.Vector:
                    return '@';
                default:
                    return '%';
            }
        }

        public readonly struct Result
        {
            public Result(ISimpleControl control, string helpText)
            {
                this.Control = control;
                this.HelpText = helpText;
            }

            public ISimpleControl Control { get; }
            public string HelpText { get; }
        }
    }
}
