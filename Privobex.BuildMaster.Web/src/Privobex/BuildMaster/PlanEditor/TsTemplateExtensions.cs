/*
 * Converts a NamedTemplate's parameter definitions into editor-side TsArgument lists on an
 * ITsTemplate, and reads those lists back as TemplateArgumentInfo values keyed by runtime variable
 * names. SetTemplateProperties fills the input and output lists. GetTemplateArguments then turns
 * each named argument into a runtime variable through ParseRuntimeVariable, whose prefix depends
 * on the argument's type string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;

namespace Privobex.BuildMaster.PlanEditor
{
    public static class TsTemplateExtensions
    {
        public static void SetTemplateProperties(this ITsTemplate tstemplate, NamedTemplate template, IReadOnlyDictionary<string, string> initialValues = null)
        {
            // Both lists are replaced on every call, so any earlier arguments are discarded; the
            // casts to List below rely on these fresh instances.
            tstemplate.TemplateArguments = new List<TsArgument>();
            tstemplate.TemplateOutputArguments = new List<TsArgument>();

            // Without a template, only initialValues are copied, as inputs with no Type or
            // Default, so they later parse with the '$' prefix.
            if (template != null)
            {
                tstemplate.TemplateName = template.Name;

                foreach (var param in template.Parameters)
                {
                    // Type is the lower-cased value type name, which ParseRuntimeVariable matches
                    // case-insensitively; Value stays null when initialValues is null or lacks the
                    // key.
                    var argument = new TsArgument
                    {
                        Name = param.Key,
                        Type = param.Value.Name.Type.ToString().ToLower(),
                        Default = param.Value.DefaultValue,
                        IsOut = param.Value.IsOut,
                        Value = initialValues != null ? initialValues.GetValueOrDefault(param.Key) : null
                    };

                    if (argument.IsOut)
                    {
                        ((List<TsArgument>)tstemplate.TemplateOutputArguments).Add(argument);
                    }
                    else
                    {
                        ((List<TsArgument>)tstemplate.TemplateArguments).Add(argument);
                    }
                }
            }
            else if (initialValues != null)
            {

                ((List<TsArgument>)tstemplate.TemplateArguments).AddRange(
                    initialValues.Select(kvp => new TsArgument { Name = kvp.Key, Value = kvp.Value })
                );
            }


        }

        public static IEnumerable<TemplateArgumentInfo> GetTemplateArguments(this ITsTemplate tstemplate)
        {
            var args = tstemplate.TemplateArguments
                .Select(t => new { TSTemplate = t, RuvName = ParseRuntimeVariable(t.Name, t.Type) })
                .Select(a => new { a, Default = a.TSTemplate.Default })
                .Where(a => a.a.RuvName != null)
                .Select(a => new TemplateArgumentInfo(a.a.RuvName, a.Default));
            var outArgs = tstemplate.TemplateOutputArguments
                .Select(t => new { TSTemplate = t, RuvName = ParseRuntimeVariable(t.Name, t.Type) })
                .Where(a => a.RuvName != null)
                .Select(a => new TemplateArgumentInfo(a.RuvName, true));

            // Inputs come before outputs, and grouping on the lower-cased name keeps only the
            // first entry per name, so an input named like an output hides that output.
            return args.Concat(outArgs)
                .GroupBy(a => a.Name.Name.ToString().ToLowerInvariant())
                .Select(g => g.First());
        }
        private static RuntimeVariableName ParseRuntimeVariable(string editorName, string selectedType)
        {
            if (string.IsNullOrWhiteSpace(editorName))
            {
                return null;
            }

            // For example, name "items" with type "vector" becomes "@items", type "map" gives
            // "%items", and any other or null type gives "$items".
            char prefix =
                string.Equals(selectedType, RuntimeValueType.Vector.ToString(), StringComparison.OrdinalIgnoreCase) ? '@' :
                string.Equals(selectedType, RuntimeValueType.Map.ToString(), StringComparison.OrdinalIgnoreCase) ? '%' :
                '$';
            return RuntimeVariableName.TryParse(prefix + editorName);
        }
    }
}
