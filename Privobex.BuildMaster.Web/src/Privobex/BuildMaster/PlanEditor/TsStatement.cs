using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.ExecutionEngine;

namespace Privobex.BuildMaster.PlanEditor
{
    /// <summary>
    /// A statement as the plan editor sees it; StatementType holds one of the <see cref="TsStatementType"/> names.
    /// </summary>
    public class TsStatement
    {
        public string StatementType { get; set; }
        public string Description { get; set; }
        public string ActionName { get; set; }
        public string TemplateName { get; set; }
        public IEnumerable<TsArgument> Arguments { get; set; } = Enumerable.Empty<TsArgument>();
        public IEnumerable<TsArgument> OutArguments { get; set; } = Enumerable.Empty<TsArgument>();
        public IEnumerable<string> PositionalArguments { get; set; } = Enumerable.Empty<string>();
        public TsArgument Variable { get; set; }
        public string Value { get; set; }
        public bool Override { get; set; }
        public string LogLevel { get; set; }
        public string ContextType { get; set; }
        public TsPredicate Predicate { get; set; }
        public IEnumerable<TsArgument> Flags { get; set; } = Enumerable.Empty<TsArgument>();
        public IEnumerable<TsStatement> Statements { get; set; } = Enumerable.Empty<TsStatement>();
        public IEnumerable<TsStatement> OtherStatements { get; set; } = Enumerable.Empty<TsStatement>();

        public static IEnumerable<TsStatement> FromStatementBlock(ScopedStatementBlock block)
        {
            return block?.Statements.Select(FromStatement).ToList() ?? new List<TsStatement>();
        }

        public static TsStatement FromStatement(Statement statement)
        {
            if (statement == null)
                throw new ArgumentNullException(nameof(statement));

            var ts = new TsStatement { Description = statement.Description };
            switch (statement)
            {
                case ActionStatement s:
                    ts.StatementType = TsStatementType.ActionStatement;
                    ts.ActionName = s.ActionName.ToString();
                    ts.Arguments = ToArguments(s.Arguments);
                    ts.OutArguments = ToArguments(s.OutArguments);
                    ts.PositionalArguments = s.PositionalArguments?.ToList() ?? new List<string>();
                    break;
                case CallTemplateStatement s:
                    ts.StatementType = TsStatementType.CallTemplateStatement;
                    ts.TemplateName = s.TemplateName.ToString();
                    ts.Arguments = ToArguments(s.Arguments);
                    ts.OutArguments = ToArguments(s.OutArguments);
                    break;
                case AssignVariableStatement s:
                    ts.StatementType = TsStatementType.AssignVariableStatement;
                    ts.Variable = TsArgument.FromRuntimeVariableName(s.VariableName, s.VariableValue);
                    ts.Override = s.Mode == VariableAssignmentMode.Override;
                    break;
                case LogStatement s:
                    ts.StatementType = TsStatementType.LogStatement;
                    ts.LogLevel = s.Level.ToString();
                    ts.Value = s.Message;
                    break;
                case AwaitStatement s:
                    ts.StatementType = TsStatementType.AwaitStatement;
                    ts.Value = s.Token;
                    break;
                case ErrorStatement:
                    ts.StatementType = TsStatementType.ErrorStatement;
                    break;
                case FailStatement:
                    ts.StatementType = TsStatementType.FailStatement;
                    break;
                case WarnStatement:
                    ts.StatementType = TsStatementType.WarnStatement;
                    break;
                case ThrowStatement:
                    ts.StatementType = TsStatementType.ThrowStatement;
                    break;
                case PredicateStatement s:
                    ts.StatementType = TsStatementType.PredicateStatement;
                    ts.Predicate = TsPredicate.FromPredicate(s.Predicate);
                    ts.Statements = FromStatementBlock(s.TrueBlock);
                    ts.OtherStatements = FromStatementBlock(s.FalseBlock);
                    break;
                case TryStatement s:
                    ts.StatementType = TsStatementType.TryStatement;
                    ts.Statements = FromStatementBlock(s.TryBlock);
                    ts.OtherStatements = FromStatementBlock(s.CatchBlock);
                    break;
                // The iteration kinds fold into one editor type: a context type marks a context iteration.
                case IterationBlockStatement s:
                    ts.StatementType = TsStatementType.ConflatedIterationStatement;
                    ts.Variable = TsArgument.FromRuntimeVariableName(s.IteratorVariable, s.Source);
                    ts.Statements = FromStatementBlock(s.Body);
                    break;
                case ContextIterationStatement s:
                    ts.StatementType = TsStatementType.ConflatedIterationStatement;
                    ts.ContextType = s.ContextType;
                    ts.Value = s.Source;
                    ts.Statements = FromStatementBlock(s.Body);
                    break;
                // The block kinds fold into one editor type: a context type marks a set-context
                // block, flags an execution directive, neither an anonymous block.
                case SetContextStatement s:
                    ts.StatementType = TsStatementType.ConflatedBlockStatement;
                    ts.ContextType = s.ContextType;
                    ts.Value = s.ContextValue;
                    ts.Statements = FromStatementBlock(s.Body);
                    break;
                case ExecutionDirectiveStatement s:
                    ts.StatementType = TsStatementType.ConflatedBlockStatement;
                    ts.Flags = ToArguments(s.Flags);
                    ts.Statements = FromStatementBlock(s.Body);
                    break;
                case AnonymousBlockStatement s:
                    ts.StatementType = TsStatementType.ConflatedBlockStatement;
                    ts.Statements = FromStatementBlock(s.Body);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(statement), "Statement type " + statement.GetType().Name + " is not supported by the plan editor.");
            }

            return ts;
        }

        public Statement ToStatement()
        {
            Statement statement;
            switch (this.StatementType)
            {
                case TsStatementType.ActionStatement:
                    statement = new ActionStatement(QualifiedName.Parse(this.ActionName), ToDictionary(this.Arguments), this.PositionalArguments, ToVariableDictionary(this.OutArguments));
                    break;
                case TsStatementType.CallTemplateStatement:
                    statement = new CallTemplateStatement(QualifiedName.Parse(this.TemplateName), ToDictionary(this.Arguments), ToVariableDictionary(this.OutArguments));
                    break;
                case TsStatementType.AssignVariableStatement:
                    statement = new AssignVariableStatement(this.Variable.ToRuntimeVariableName(), this.Variable.Value, this.Override ? VariableAssignmentMode.Override : VariableAssignmentMode.Assert);
                    break;
                case TsStatementType.LogStatement:
                    statement = new LogStatement((LogLevel)Enum.Parse(typeof(LogLevel), this.LogLevel ?? nameof(Privobex.ExecutionEngine.LogLevel.Information), true), this.Value);
                    break;
                case TsStatementType.AwaitStatement:
                    statement = new AwaitStatement(this.Value);
                    break;
                case TsStatementType.ErrorStatement:
                    statement = new ErrorStatement();
                    break;
                case TsStatementType.FailStatement:
                    statement = new FailStatement();
                    break;
                case TsStatementType.WarnStatement:
                    statement = new WarnStatement();
                    break;
                case TsStatementType.ThrowStatement:
                    statement = new ThrowStatement();
                    break;
                case TsStatementType.PredicateStatement:
                    statement = new PredicateStatement((this.Predicate ?? new TsPredicate { PredicateType = TsPredicateType.TruePredicate, Value1 = "true" }).ToPredicate(), ToBlock(this.Statements), ToBlock(this.OtherStatements));
                    break;
                case TsStatementType.TryStatement:
                    statement = new TryStatement(ToBlock(this.Statements), ToBlock(this.OtherStatements));
                    break;
                case TsStatementType.ConflatedIterationStatement:
                    statement = string.IsNullOrEmpty(this.ContextType)
                        ? new IterationBlockStatement(this.Variable.ToRuntimeVariableName(), this.Variable.Value, ToBlock(this.Statements))
                        : new ContextIterationStatement(this.ContextType, this.Value, ToBlock(this.Statements));
                    break;
                case TsStatementType.ConflatedBlockStatement:
                    if (!string.IsNullOrEmpty(this.ContextType))
                        statement = new SetContextStatement(this.ContextType, this.Value, ToBlock(this.Statements));
                    else if (this.Flags != null && this.Flags.Any())
                        statement = new ExecutionDirectiveStatement(ToDictionary(this.Flags), ToBlock(this.Statements));
                    else
                        statement = new AnonymousBlockStatement(ToBlock(this.Statements));
                    break;
                default:
                    throw new InvalidOperationException("Statement type " + this.StatementType + " is not supported by the plan editor.");
            }

            statement.Description = this.Description;
            return statement;
        }

        private static ScopedStatementBlock ToBlock(IEnumerable<TsStatement> statements) => new ScopedStatementBlock((statements ?? Enumerable.Empty<TsStatement>()).Select(s => s.ToStatement()));
        private static List<TsArgument> ToArguments(IReadOnlyDictionary<string, string> arguments) => arguments?.Select(a => new TsArgument { Name = a.Key, Value = a.Value }).ToList() ?? new List<TsArgument>();
        private static List<TsArgument> ToArguments(IReadOnlyDictionary<string, RuntimeVariableName> arguments) => arguments?.Select(a => new TsArgument { Name = a.Key, Value = a.Value.ToString() }).ToList() ?? new List<TsArgument>();
        private static Dictionary<string, string> ToDictionary(IEnumerable<TsArgument> arguments) => (arguments ?? Enumerable.Empty<TsArgument>()).ToDictionary(a => a.Name, a => a.Value, StringComparer.OrdinalIgnoreCase);
        private static Dictionary<string, RuntimeVariableName> ToVariableDictionary(IEnumerable<TsArgument> arguments) => (arguments ?? Enumerable.Empty<TsArgument>()).ToDictionary(a => a.Name, a => RuntimeVariableName.Parse(a.Value), StringComparer.OrdinalIgnoreCase);
    }
}
