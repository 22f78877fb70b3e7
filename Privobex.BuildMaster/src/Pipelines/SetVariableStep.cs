/*
 * Represents a variable assignment step: it normalizes the variable name through
 * RuntimeVariableName and stores it as text. WriteTo emits an "##AH:SetVariable" marker followed
 * by an AssignVariableStatement in Assert mode. The second constructor takes the name and value
 * from an existing statement.
 */
using Privobex.Documentation;
using Privobex.ExecutionEngine;

namespace Privobex.BuildMaster.Pipelines
{
    public sealed class SetVariableStep : PrePostScript
    {
        public const string Header = "SetVariable";

        public SetVariableStep(string name, string value)
        {
            // When TryParse returns null, the name is parsed again with a "$" prefix, so in that
            // case "Foo" is stored as the parsed form of "$Foo".
            var parsedName = RuntimeVariableName.TryParse(name) ?? RuntimeVariableName.Parse("$" + name);
            this.Name = parsedName.ToString();
            this.Value = value;
        }
        public SetVariableStep(AssignVariableStatement action)
        {
            this.Name = action.VariableName.ToString();
            this.Value = action.VariableValue;
        }

        public string Name { get; }
        public string Value { get; }

        public override void WriteTo(ScriptWriter writer)
        {
            writer.Write("##AH:" + Header);

            new AssignVariableStatement(
                RuntimeVariableName.Parse(this.Name),
                this.Value,
                VariableAssignmentMode.Assert
            ).Write(writer);
        }
        public override RichDescription GetDescription()
        {
            return new RichDescription(
                "Set ",
                new Hilite(this.Name),
                "=",
                new Hilite(this.Value)
            );
        }

    }
}
