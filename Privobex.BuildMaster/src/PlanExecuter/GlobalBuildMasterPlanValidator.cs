/*
 * Hooks into the compiler's global statement validation and checks plan statements against the
 * loaded extensions. Context-setting and context-iteration statements are accepted only when their
 * context is server, directory or role, compared case-insensitively. Action statements must name a
 * known operation and supply each of its required arguments. The required arguments for each
 * operation type are found by reflection once and cached, so later statements using the same
 * operation skip reflection.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Privobex.BuildMaster.Extensibility;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Parser;

namespace Privobex.BuildMaster.PlanExecuter
{
    public static class GlobalBuildMasterPlanValidator
    {
        /// <summary>
        /// Shared across threads and keyed by operation type. It holds only properties that are
        /// required, have no default value and carry at least one script alias.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, PropertyInfo[]> operationProperties = new ConcurrentDictionary<Type, PropertyInfo[]>();

        /// <summary>
        /// Must run before compiling for these checks to happen. Each call adds another handler to
        /// the static event.
        /// </summary>
        public static void Initialize() => Compiler.GlobalValidateStatement += HandleValidateStatement;

        private static void HandleValidateStatement(object? sender, ValidateStatementEventArgs e)
        {
            // Statements of any other kind pass without errors.
            if (e.Statement is SetContextStatement setContext)
                Validate(setContext, e);
            else if (e.Statement is ContextIterationStatement contextStmt)
                Validate(contextStmt, e);
            else if (e.Statement is ActionStatement actionStmt)
                Validate(actionStmt, e);
        }

        private static void Validate(ActionStatement statement, ValidateStatementEventArgs e)
        {
            Type? operationType;
            // A null lookup and a thrown exception both produce one "Unknown operation" error,
            // with the exception message appended in the second case, and stop any further checks.
            try
            {
                operationType = ExtensionsManager.TryGetOperation(statement.ActionName.Namespace, statement.ActionName.Name);
                if (operationType == null)
                {
                    e.AddError("Unknown operation \"" + statement.ActionName.FullName + "\"");
                    return;
                }
            }
            catch (Exception ex)
            {
                e.AddError("Unknown operation \"" + statement.ActionName.FullName + "\": " + ex.Message);
                return;
            }

            var requiredProperties = operationProperties.GetOrAdd(operationType, getPropertyInfo);

            foreach (var prop in requiredProperties)
            {
                // Positional arguments are taken to supply the default property, so its named
                // alias is not demanded.
                if (prop.IsDefault && statement.PositionalArguments.Length > 0)
                    continue;

                // Cached entries always have at least one alias, so this starts true, and any
                // alias present as a named key clears it. Example: with aliases ["File","Path"]
                // and a "Path" argument, nothing is reported.
                var missing = prop.Aliases.Length > 0;
                foreach (var alias in prop.Aliases)
                {
                    if (statement.Arguments.ContainsKey(alias))
                    {
                        missing = false;
                        break;
                    }
                }

                if (missing)
                    e.AddError($"Missing required \"{prop.Aliases[0]}\" argument for \"{statement.ActionName.FullName}\" operation.");
            }

            // A static local function, so the GetOrAdd factory captures no state.
            static PropertyInfo[] getPropertyInfo(Type operationType)
            {
                // If the type has no DefaultProperty attribute, this is null and no property is
                // marked default.
                var defaultPropertyName = operationType.GetCustomAttribute<DefaultPropertyAttribute>()?.Name;

                return operationType.GetProperties()
                    .Where(n => n.IsDefined(typeof(RequiredAttribute)) && !n.IsDefined(typeof(DefaultValueAttribute)))
                    .Select(s => new
                    {
                        p = s,
                        aliases = s.GetCustomAttributes<Privobex.Extensibility.ScriptAliasAttribute>()
                            .Select(t => string.Intern(t.Alias))
                            .ToArray()
                    })
                    .Where(u => u.aliases.Length > 0)
                    .Select(v => new PropertyInfo(v.p.Name == defaultPropertyName, v.aliases))
                    .ToArray();
            }
        }

        private static void Validate(SetContextStatement statement, ValidateStatementEventArgs e) => Validate(statement.ContextType, e);
        private static void Validate(ContextIterationStatement statement, ValidateStatementEventArgs e) => Validate(statement.ContextType, e);
        private static void Validate(string contextType, ValidateStatementEventArgs e)
        {
            if (!string.Equals(contextType, "server", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(contextType, "directory", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(contextType, "role", StringComparison.OrdinalIgnoreCase))
            {
                e.AddError("Invalid context \"" + contextType + "\" in \"for\" statement. Valid contexts are \"server\" or \"directory\".");
            }
        }

        /// <summary>
        /// Inside this class, this struct hides System.Reflection.PropertyInfo.
        /// </summary>
        private readonly struct PropertyInfo
        {
            public PropertyInfo(bool isDefault, string[] aliases)
            {
                this.IsDefault = isDefault;
                this.Aliases = aliases;
            }
            public bool IsDefault { get; }
            public string[] Aliases { get; }
        }
    }
}
