/*
 * Looks up variable values and variable functions for the legacy evaluation context. If a caller
 * passes a variable dictionary, lookups use a case-insensitive copy of it. Otherwise the values
 * are loaded once, on the first lookup, from the database and from scoped, release and package
 * variables, with later sources overriding earlier ones. Function lookups use two process-wide
 * maps from script alias or legacy alias to function type, each built on first use, and every
 * successful lookup creates a new instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.VariableFunctions;
using Privobex.BuildMaster.Extensibility.Variables;
using Privobex.Extensibility; // the older context's interface is ILegacyVariableEvaluationContext now, and functions are the SDK's
using Privobex.Extensibility.VariableFunctions;
using Privobex.SlimController;
using IVariableEvaluationContext = Privobex.BuildMaster.Extensibility.VariableFunctions.ILegacyVariableEvaluationContext;

namespace Privobex.BuildMaster.Variables
{
    public sealed class StandardVariableEvaluationContext : IVariableEvaluationContext
    {
        /// <summary>
        /// Maps every non-blank ScriptAlias, ignoring case, to the function type that declares it.
        /// </summary>
        private static readonly Lazy<Dictionary<string, Type>> FunctionsByName;
        private static readonly Lazy<Dictionary<string, Type>> FunctionsByAlias;

        /// <summary>
        /// Non-null only when the constructor was given a dictionary; while set, lazyVariables is
        /// never evaluated and no database call is made.
        /// </summary>
        private Dictionary<string, string> variables;
        private Lazy<Dictionary<string, string>> lazyVariables;
        
        static StandardVariableEvaluationContext()
        {
            FunctionsByName = new Lazy<Dictionary<string, Type>>(
                () =>
                {
                    var functions = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
                    foreach (var e in ExtensionsManager.GetComponentsByBaseClass<VariableFunction>())
                    {
                        // The indexer overwrites entries, so if two types declare the same alias,
                        // the type enumerated last wins.
                        foreach (var alias in e.ComponentType.GetCustomAttributes<ScriptAliasAttribute>().Select(a => a?.Alias).Where(a => !string.IsNullOrWhiteSpace(a)))
                            functions[alias] = e.ComponentType;
                    }

                    return functions;
                }
            );
            
            // Grouping by legacy alias keeps the first type found for a duplicate alias, which is
            // the opposite of FunctionsByName, where the last one wins.
            FunctionsByAlias = new Lazy<Dictionary<string, Type>>(
                () => 
                    ExtensionsManager.GetComponentsByBaseClass<VariableFunction>()
                        .Where(f => !string.IsNullOrEmpty(f.ComponentType.GetCustomAttribute<LegacyAliasAttribute>()?.LegacyAlias))
                        .GroupBy(f => f.ComponentType.GetCustomAttribute<LegacyAliasAttribute>()?.LegacyAlias, StringComparer.OrdinalIgnoreCase)
                        .ToDictionary(f => f.Key, f => f.First().ComponentType, StringComparer.OrdinalIgnoreCase)
            );
        }

        /// <summary>
        /// A null genericContext throws; a null variables argument leaves the lookup to the
        /// database-backed lazy loader.
        /// </summary>
        public StandardVariableEvaluationContext(IGenericBuildMasterContext genericContext, IDictionary<string, string> variables)
            :this()
        {
            if (genericContext == null)
                throw new ArgumentNullException(nameof(genericContext));

            this.GenericContext = genericContext;
            if (variables != null)
                this.variables = new Dictionary<string, string>(variables, StringComparer.OrdinalIgnoreCase);


        }
        public StandardVariableEvaluationContext(IGenericBuildMasterContext genericContext)
            : this(genericContext, null)
        {
        }

        /// <summary>
        /// Chained first by the public constructors, so lazyVariables exists before GenericContext
        /// is assigned; the closure reads GenericContext only on first evaluation, by which time it
        /// is set.
        /// </summary>
        private StandardVariableEvaluationContext()
        {
            lazyVariables = new Lazy<Dictionary<string, string>>(
                () =>
                {
                    int? executionId = null;
                    int? appGroupId = null;
                    int? appId = null;
                    int? deployableId = null;
                    int? promotionId = null;

                    string releaseNumber = null;
                    string buildNumber = null;

                    // With an execution id, only that id and the environment, role and server ids
                    // go to the query. Without one, only the most specific of promotion,
                    // deployable, application and group is passed, along with release and build
                    // numbers. For example, with no promotion and deployable 5, deployable_Id is 5
                    // and both application ids stay null.
                    executionId = this.GenericContext.ExecutionId;
                    if (executionId == null)
                    {
                        promotionId = this.GenericContext.PromotionId;
                        if (promotionId == null)
                        {
                            deployableId = this.GenericContext.DeployableId;
                            if (deployableId == null)
                            {
                                appId = this.GenericContext.ApplicationId;
                                if (appId == null)
                                    appGroupId = this.GenericContext.ApplicationGroupId;
                            }
                        }

                        releaseNumber = this.GenericContext.ReleaseNumber;
                        buildNumber = this.GenericContext.BuildNumber;
                    }

                    // ToDictionary throws if two rows share a name that differs only in case.
                    var variables = DB.Variables_GetVariableValues(
                        environment_Id: this.GenericContext.EnvironmentId,
                        serverRole_Id: this.GenericContext.ServerRoleId,
                        server_Id: this.GenericContext.ServerId,
                        applicationGroup_Id: appGroupId,
                        application_Id: appId,
                        deployable_Id: deployableId,
                        release_Number: releaseNumber,
                        build_Number: buildNumber,
                        promotion_Id: promotionId,
                        execution_Id: executionId
                    ).ToDictionary(v => v.Variable_Name, v => v.Value_Text, StringComparer.OrdinalIgnoreCase);

                    // Only scalar variables are copied. Ordering by Scope means that, for a
                    // repeated name, the one with the highest scope value is written last and
                    // kept, and all of them override the database values.
                    foreach (var v in BuildMasterVariable.GetVariablesAccessibleFromScope(this.GenericContext, null, null, true).Where(v => v.Name.Type == Privobex.ExecutionEngine.RuntimeValueType.Scalar).OrderBy(v => v.Scope))
                    {
                        variables[v.Name.Name] = v.Value.AsString();
                    }

                    // Release variables, and then package variables, are applied last, so a
                    // package value overrides a release value, which overrides all earlier ones.
                    if (this.GenericContext.ApplicationId != null && this.GenericContext.ReleaseNumber != null)
                    {
                        using (var db = new DB.Context())
                        {
                            // First throws if no release row comes back for this application and
                            // release number.
                            int releaseId = db.Releases_GetRelease(this.GenericContext.ApplicationId, this.GenericContext.ReleaseNumber).Releases_Extended.First().Release_Id;
                            // Only scalar release variables are written.
                            foreach (var v in db.Variables_GetReleaseVariables(releaseId).Select(v => new { v, var = new BuildMasterVariable(v) }).Where(a => a.var.Name.Type == Privobex.ExecutionEngine.RuntimeValueType.Scalar).Select(a => new BuildMasterVariable(a.v)))
                            {
                                variables[v.Name.Name] = v.Value.AsString();
                            }

                            // Package variables are read only when a build number is known as
                            // well.
                            if (this.GenericContext.BuildNumber != null)
                            {
                                int buildId = db.Builds_GetBuild(this.GenericContext.ApplicationId, this.GenericContext.ReleaseNumber, this.GenericContext.BuildNumber).Build_Id;
                                foreach (var v in db.Variables_GetPackageVariables(buildId).Select(v => new { v, var = new BuildMasterVariable(v) }).Where(a => a.var.Name.Type == Privobex.ExecutionEngine.RuntimeValueType.Scalar).Select(a => new BuildMasterVariable(a.v)))
                                {
                                    variables[v.Name.Name] = v.Value.AsString();
                                }
                            }
                        }
                    }

                    return variables;
                }
            );
        }

        /// <summary>
        /// Assigned only in the constructor.
        /// </summary>
        public IGenericBuildMasterContext GenericContext { get; private set; }

        /// <summary>
        /// Returns null for an unknown name. On the lazy path, the first call runs the whole load
        /// above, and later calls reuse the result.
        /// </summary>
        public string GetVariableValue(string variableName)
        {
            if (this.variables != null)
                return this.variables.GetValueOrDefault(variableName);
            else
                return this.lazyVariables.Value.GetValueOrDefault(variableName);
        }

        /// <summary>
        /// Name matching ignores case. It returns null for an unknown name, and otherwise a fresh
        /// instance on every call, so callers share no function state.
        /// </summary>
        public VariableFunction GetFunction(string functionName)
        {
            var function = FunctionsByName.Value.GetValueOrDefault(functionName);
            if (function == null)
                return null;

            return (VariableFunction)SlimActivator.CreateInstance(function);
        }

        /// <summary>
        /// Works like GetFunction, but looks the type up by legacy alias.
        /// </summary>
        public VariableFunction GetFunctionByAlias(string functionAlias)
        {
            var function = FunctionsByAlias.Value.GetValueOrDefault(functionAlias);
            if (function == null)
                return null;

            return (VariableFunction)SlimActivator.CreateInstance(function);
        }
    }
}
