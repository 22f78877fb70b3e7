/*
 * Defines a promotion requirement that passes when a named variable, evaluated for the promotion,
 * equals a configured value, compared ordinally and ignoring case. Before use, the stored name is
 * turned into variable syntax. A name that already starts with $, @ or % is kept as it is; other
 * names get a $ prefix or a ${...} wrapper, depending on the method. GetStatusAsync parses that
 * name as a processed string and evaluates it against a context built from the promotion context.
 * GetDescription only renders the expected assignment, without evaluating anything.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
// using Privobex.BuildMaster.ExecutionEngine.Variables; (no such namespace in this product)
using Privobex.BuildMaster.Variables;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility.PromotionRequirements;
using Privobex.Serialization;

#nullable enable

namespace Privobex.BuildMaster.Extensibility.PromotionRequirements
{
    [DisplayName("Variable")]
    [Description("Ensures a specified variable value before promotion to the pipeline stage.")]
    [Obsolete("Replaced by specialized automated check")]
    [Browsable(false)]
    [PersistFrom("Privobex.BuildMaster.Extensibility.PromotionRequirements.VariablePromotionRequirement,BuildMasterExtensions")]
    public sealed class VariablePromotionRequirement : PromotionRequirement
    {
        [Persistent]
        [Required]
        [DisplayName("Variable name")]
        public string? VariableName { get; set; }
        [Persistent]
        [Required]
        [DisplayName("Required value")]
        public string? VariableValue { get; set; }

        /// <summary>
        /// Normalizes VariableName into a variable reference. Null becomes empty and stays empty,
        /// and a leading $, @ or % leaves the name unchanged. A name containing a space is wrapped,
        /// so 'my var' becomes '${my var}'; otherwise 'Foo' becomes '$Foo'.
        /// </summary>
        internal string GetProcessedVariableName()
        {
            var name = this.VariableName ?? string.Empty;
            // Checking the length first keeps name[0] from throwing on an empty name.
            if (name.Length > 0)
            {
                switch (name[0])
                {
                    case '$':
                    case '@':
                    case '%':
                        break;
                    default:
                        if (name.Contains(" "))
                        {
                            name = "${" + name + "}";
                        }
                        else
                        {
                            name = "$" + name;
                        }

                        break;
                }
            }

            return name;
        }

        /// <summary>
        /// Every unprefixed name is wrapped here, with or without spaces, so 'Foo' is evaluated as
        /// '${Foo}'.
        /// </summary>
        public override async Task<PromotionRequirementStatus> GetStatusAsync(PromotionContext context)
        {
            var name = this.VariableName ?? string.Empty;
            if (name.Length > 0)
            {
                switch (name[0])
                {
                    case '$':
                    case '@':
                    case '%':
                        break;
                    default:
                        name = "${" + name + "}";
                        break;
                }
            }

            var evalContext = new BuildMasterVariableEvaluationContext(new SimpleBuildMasterContext(context));
            // Parsing the name as a processed string resolves it as variable syntax rather than
            // comparing it as literal text.
            var value = await ProcessedString.Parse(name).EvaluateValueAsync(evalContext);

            // The comparison ignores case, so a required value of 'true' passes when the variable
            // evaluates to 'True'.
            if (string.Equals(this.VariableValue, value.AsString(), StringComparison.OrdinalIgnoreCase))
                return new PromotionRequirementStatus(PromotionRequirementState.Passed, new RichDescription(new Hilite(name), " = ", new Hilite(value.ToString())));
            else
                return new PromotionRequirementStatus(PromotionRequirementState.Failed, new RichDescription(new Hilite(name), " = ", new Hilite(value.ToString()), " (must be ", new Hilite(this.VariableValue), ")"));
        }

        /// <summary>
        /// Renders 'name = value' for display without evaluating; an unprefixed name only gets a $,
        /// so 'Foo' shows as '$Foo'.
        /// </summary>
        public override RichDescription GetDescription()
        {
            var name = this.VariableName ?? string.Empty;
            if (name.Length > 0)
            {
                switch (name[0])
                {
                    case '$':
                    case '@':
                    case '%':
                        break;
                    default:
                        name = "$" + name;
                        break;
                }
            }

            return new RichDescription(new Hilite(name), " = ", new Hilite(this.VariableValue));
        }
    }
}
