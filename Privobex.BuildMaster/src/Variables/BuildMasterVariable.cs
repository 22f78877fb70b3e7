using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Variables;

namespace Privobex.BuildMaster.Variables;

/// <summary>
/// A variable as stored (configuration, release or build variable) or given in code: its name
/// (the prefix gives its type), its text as entered, and the scope it was set in.
/// </summary>
public sealed class BuildMasterVariable
{
    private RuntimeValue? value;

    public BuildMasterVariable(Data.Tables.Variables variable)
        : this(variable, ScopeOf(variable))
    {
        this.Id = variable.Variable_Id;
        this.EnvironmentId = variable.Environment_Id;
        this.ServerRoleId = variable.ServerRole_Id;
        this.ServerId = variable.Server_Id;
        this.ApplicationGroupId = variable.ApplicationGroup_Id;
        this.ApplicationId = variable.Application_Id;
        this.DeployableId = variable.Deployable_Id;
    }
    public BuildMasterVariable(ReleaseVariables variable)
        : this(variable, BuildMasterVariableScope.Release)
    {
    }
    public BuildMasterVariable(BuildVariables variable)
        : this(variable, BuildMasterVariableScope.Build)
    {
    }
    public BuildMasterVariable(DeploymentVariables variable)
        : this(variable, BuildMasterVariableScope.Deployment)
    {
    }
    /// <summary>A variable given in code; a name without $, @ or % is a scalar.</summary>
    public BuildMasterVariable(string name, string value, BuildMasterVariableScope scope, bool isSensitive)
    {
        this.Name = ParseName(name, null);
        this.UnprocessedValue = value ?? string.Empty;
        this.Scope = scope;
        this.Sensitive = isSensitive;
    }
    private BuildMasterVariable(IVariableData variable, BuildMasterVariableScope scope)
    {
        this.Name = ParseName(variable.Variable_Name, variable.ValueType_Code);
        this.UnprocessedValue = PrivobexLib.UTF8Encoding.GetString(variable.Variable_Value ?? []);
        this.Sensitive = (bool)variable.Sensitive_Indicator;
        this.EvaluateVariables = (bool)variable.EvaluateVariables_Indicator;
        this.Scope = scope;
    }

    public RuntimeVariableName Name { get; }
    /// <summary>The text as it was entered.</summary>
    public string UnprocessedValue { get; }
    /// <summary>The value the text stands for: a scalar is the text itself, a vector or map its literal read.</summary>
    public RuntimeValue Value => this.value ??= ParseValue(this.Name.Type, this.UnprocessedValue);
    public bool Sensitive { get; }
    public bool EvaluateVariables { get; }
    public BuildMasterVariableScope Scope { get; }
    public bool HasMultipleScopes => (this.Scope & (this.Scope - 1)) != 0;
    public int? Id { get; }
    public int? EnvironmentId { get; }
    public int? ServerRoleId { get; }
    public int? ServerId { get; }
    public int? ApplicationGroupId { get; }
    public int? ApplicationId { get; }
    public int? DeployableId { get; }

    /// <summary>
    /// The configuration variables whose scope the context lies in (global ones included), or only
    /// those named <paramref name="variableName"/>; ordered from the least to the most specific scope.
    /// With <paramref name="onlyEvaluateAccessibleVariables"/> false, the variables of the server's
    /// roles and environments are included as well.
    /// </summary>
    public static IEnumerable<BuildMasterVariable> GetVariablesAccessibleFromScope(IGenericBuildMasterContext context, string variableName = null, BuildMasterVariableScope? scope = null, bool onlyEvaluateAccessibleVariables = true)
    {
        if (context == null)
            throw new ArgumentNullException(nameof(context));

        var variables = DB.Variables_GetVariablesAccessibleFromScope(
            Environment_Id: context.EnvironmentId,
            ServerRole_Id: context.ServerRoleId,
            Server_Id: context.ServerId,
            ApplicationGroup_Id: context.ApplicationGroupId,
            Application_Id: context.ApplicationId,
            Variable_Name: AH.NullIf(variableName?.TrimStart('$', '@', '%'), string.Empty),
            ExpandRolesAndEnvironments_Indicator: !onlyEvaluateAccessibleVariables,
            IncludeSystemVariables_Indicator: true
        );

        return variables
            .Select(v => new BuildMasterVariable(v))
            .Where(v => scope == null || (v.Scope & scope.Value) != 0)
            .OrderBy(v => Specificity(v.Scope))
            .ToList();
    }

    private static BuildMasterVariableScope ScopeOf(Data.Tables.Variables v)
    {
        var scope = (BuildMasterVariableScope)0;
        if (v.Environment_Id != null)
            scope |= BuildMasterVariableScope.Environment;
        if (v.ServerRole_Id != null)
            scope |= BuildMasterVariableScope.ServerRole;
        if (v.Server_Id != null)
            scope |= BuildMasterVariableScope.Server;
        if (v.ApplicationGroup_Id != null)
            scope |= BuildMasterVariableScope.ApplicationGroup;
        if (v.Application_Id != null || v.Deployable_Id != null)
            scope |= BuildMasterVariableScope.Application;
        return scope == 0 ? BuildMasterVariableScope.Global : scope;
    }
    /// <summary>The highest scope bit set: a variable of a more specific scope overrides one of a wider scope.</summary>
    internal static int Specificity(BuildMasterVariableScope scope)
    {
        int value = (int)scope, bit = 0;
        while ((value >>= 1) != 0)
            bit++;
        return bit;
    }
    private static RuntimeVariableName ParseName(string name, string typeCode)
    {
        name ??= string.Empty;
        if (name.Length > 0 && (name[0] == '$' || name[0] == '@' || name[0] == '%'))
            return RuntimeVariableName.Parse(name);

        var type = typeCode switch
        {
            Domains.VariableValueType.Vector => RuntimeValueType.Vector,
            Domains.VariableValueType.Map => RuntimeValueType.Map,
            _ => RuntimeValueType.Scalar
        };
        return new RuntimeVariableName(name, type);
    }
    private static RuntimeValue ParseValue(RuntimeValueType type, string text)
    {
        if (type == RuntimeValueType.Scalar)
            return new RuntimeValue(text);

        // a vector or map is stored as its literal, such as @(a, b) or %(k: v)
        var value = ProcessedString.Parse(text).Evaluate(new EmptyVariableEvaluationContext());
        if (value.ValueType != type)
            throw new FormatException($"The value of {GetPrefix(type)}variable is not a {type} literal: {text}");
        return value;
    }
    private static char GetPrefix(RuntimeValueType type) => RuntimeVariableName.GetPrefix(type);
}
