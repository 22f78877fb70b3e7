/*
 * Defines the string names the plan editor uses for statement kinds and decides which statements
 * the editor treats as blocks. A statement counts as a block either by its exact runtime engine
 * type, checked against seven types, or by its editor type name, checked against four names.
 */
using System;
using Privobex.ExecutionEngine;

namespace Privobex.BuildMaster.PlanEditor
{
    /// <summary>
    /// Mapping of Privobex.ExecutionEngine.Statement types to TsStatement types for plan editor
    /// </summary>
    public static class TsStatementType
    {
        public const string ActionStatement = "ActionStatement";
        public const string AssignVariableStatement = "AssignVariableStatement";
		public const string AwaitStatement = "AwaitStatement";
        public const string CallTemplateStatement = "CallTemplateStatement";
        public const string ErrorStatement = "ErrorStatement";
        public const string FailStatement = "FailStatement";
        public const string ConflatedIterationStatement = "ConflatedIterationStatement";
        public const string PredicateStatement = "PredicateStatement";
        public const string ThrowStatement = "ThrowStatement";
        public const string TryStatement = "TryStatement";
        public const string WarnStatement = "WarnStatement";
        public const string NormalStatement = "NormalStatement";
        public const string LogStatement = "LogStatement";
        public const string ConflatedBlockStatement = "ConflatedBlockStatement";

        public const string NamedTemplate = "NamedTemplate";

        /// <summary>
        /// A null statement gives a null type, which equals none of the listed types, so the result
        /// is false.
        /// </summary>
        public static bool IsTsBlock(this Statement statement) => IsBlock(statement?.GetType());

        /// <summary>
        /// This uses exact type equality, so a class derived from one of these types is not counted
        /// as a block.
        /// </summary>
        public static bool IsBlock(Type type) => 
            type == typeof(SetContextStatement) ||
            type == typeof(ExecutionDirectiveStatement) ||
            type == typeof(AnonymousBlockStatement) ||
            type == typeof(PredicateStatement) ||
            type == typeof(TryStatement) ||
            type == typeof(IterationBlockStatement) ||
            type == typeof(ContextIterationStatement);

        /// <summary>
        /// The comparison is ordinal and case-sensitive. A null or unlisted name returns false.
        /// </summary>
        public static bool IsBlock(string tsTypeName) =>
            tsTypeName == ConflatedIterationStatement ||
            tsTypeName == PredicateStatement  ||
            tsTypeName == TryStatement ||
            tsTypeName == ConflatedBlockStatement;
    }
}
