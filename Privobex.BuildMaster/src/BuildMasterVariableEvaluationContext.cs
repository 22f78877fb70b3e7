using System.Reflection;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Variables;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster;

/// <summary>
/// Resolves $variables and $Functions() in the scope of a <see cref="IBuildMasterContext"/>: the
/// variables given to it first, then the build's and the release's variables, then the
/// configuration variables whose scope the context lies in (the most specific scope wins). Values
/// marked to evaluate variables are evaluated in this same context.
/// </summary>
public class BuildMasterVariableEvaluationContext : IVariableEvaluationContext, ICredentialResolutionContext
{
    private readonly BuildMasterVariable[] additionalVariables;
    private readonly Lazy<List<BuildMasterVariable>> scopedVariables;
    private readonly HashSet<RuntimeVariableName> evaluating = [];

    public BuildMasterVariableEvaluationContext(IBuildMasterContext context, IEnumerable<BuildMasterVariable> additionalVariables = null)
    {
        this.BuildMasterContext = context ?? throw new ArgumentNullException(nameof(context));
        this.additionalVariables = additionalVariables?.ToArray() ?? [];
        this.scopedVariables = new Lazy<List<BuildMasterVariable>>(this.LoadVariables);
    }
    /// <summary>
    /// For the older model's contexts, which give release and build by number.
    /// </summary>
    protected BuildMasterVariableEvaluationContext(IGenericBuildMasterContext context, IEnumerable<BuildMasterVariable> additionalVariables)
        : this(context as IBuildMasterContext ?? new SimpleBuildMasterContext(context ?? throw new ArgumentNullException(nameof(context))), additionalVariables)
    {
    }

    public IBuildMasterContext BuildMasterContext { get; }
    public int? ApplicationId => this.BuildMasterContext.ApplicationId;
    public int? EnvironmentId => this.BuildMasterContext.EnvironmentId;

    public virtual RuntimeValue? TryGetVariableValue(RuntimeVariableName variableName)
    {
        if (variableName == null)
            return null;

        var variable = this.additionalVariables.LastOrDefault(v => v.Name == variableName)
            ?? this.scopedVariables.Value.FirstOrDefault(v => v.Name == variableName);
        if (variable == null)
            return null;

        if (!variable.EvaluateVariables || !this.evaluating.Add(variableName))
            return variable.Value;

        try
        {
            return ProcessedString.Parse(variable.UnprocessedValue).Evaluate(this);
        }
        finally
        {
            this.evaluating.Remove(variableName);
        }
    }
    public virtual async ValueTask<RuntimeValue?> TryEvaluateFunctionAsync(RuntimeVariableName functionName, IList<RuntimeValue> arguments)
    {
        var component = this.GetFunction(functionName);
        if (component == null)
            return null;

        var function = (VariableFunction)Activator.CreateInstance(component.ComponentType);
        function.Initialize(arguments);
        return await function.EvaluateAsync(this.BuildMasterContext).ConfigureAwait(false);
    }
    /// <summary>The installed variable function with the name as one of its script aliases, or null.</summary>
    public ExtensionComponent GetFunction(RuntimeVariableName functionName)
    {
        if (functionName == null)
            return null;

        return ExtensionsManager.GetComponentsByBaseClass<VariableFunction>()
            .FirstOrDefault(c => c.ComponentType.GetCustomAttributes<ScriptAliasAttribute>().Any(a => string.Equals(a.Alias, functionName.Name, StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>Build variables, then release variables, then configuration variables from the most specific scope.</summary>
    private List<BuildMasterVariable> LoadVariables()
    {
        var list = new List<BuildMasterVariable>();
        var context = this.BuildMasterContext;
        if (context.BuildId != null)
            list.AddRange(DB.Variables_GetBuildVariables(context.BuildId).Select(v => new BuildMasterVariable(v)));
        if (context.ReleaseId != null)
            list.AddRange(DB.Variables_GetReleaseVariables(context.ReleaseId).Select(v => new BuildMasterVariable(v)));

        var generic = context as IGenericBuildMasterContext ?? new SimpleBuildMasterContext(context);
        list.AddRange(BuildMasterVariable.GetVariablesAccessibleFromScope(generic).Reverse());
        return list;
    }
}
