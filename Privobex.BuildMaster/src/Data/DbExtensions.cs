using System.Data.Common;
using Privobex.BuildMaster.ClusterManagement;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Serialization;

#nullable enable

namespace Privobex.BuildMaster.Data;

public static class DBExtensions
{
    /// <summary>
    /// The application read as the older procedure returned it: the list of applications (this one, or none)
    /// and a second result set this schema doesn't have.
    /// </summary>
    public static void Deconstruct(this Tables.Applications_Extended application, out IList<Tables.Applications_Extended> applications, out IList<object> others)
    {
        applications = application == null ? [] : [application];
        others = [];
    }

    /// <summary>
    /// Applications_EditApplication under the argument names the template application passes (the schemes by
    /// name, the advanced settings as the application's configuration XML).
    /// </summary>
    public static Task Applications_EditApplicationAsync(this DB.Context db, int? Application_Id, string Application_Name, string Application_Description, int? ApplicationGroup_Id, string ReleaseNumber_Scheme, string BuildNumber_Scheme, string AdvancedSettings_Xml) =>
        db.Applications_EditApplicationAsync(Application_Id, Application_Name, Application_Description, ApplicationGroup_Id, ReleaseNumber_Scheme_Name: ReleaseNumber_Scheme, BuildNumber_Scheme_Name: BuildNumber_Scheme, ApplicationConfiguration_Xml: AdvancedSettings_Xml);

    /// <summary>Variables_CreateOrUpdateVariable under the argument names the template application passes.</summary>
    public static Task<int?> Variables_CreateOrUpdateVariableAsync(this DB.Context db, string Variable_Name, string Variable_Type, byte[] Value_Xml, int? Application_Id, Privobex.Data.YNIndicator? Sensitive_Indicator, Privobex.Data.YNIndicator? Evaluate_Indicator) =>
        db.Variables_CreateOrUpdateVariableAsync(Variable_Name, ValueType_Code: Variable_Type, Variable_Value: Value_Xml, Application_Id: Application_Id, Sensitive_Indicator: Sensitive_Indicator, EvaluateVariables_Indicator: Evaluate_Indicator);

    /// <summary>
    /// The renderer of the variable name in the application and group, created or rewritten, under the
    /// argument names the template application passes; this schema keeps no renderers by server, so a
    /// server id is refused.
    /// </summary>
    public static async Task<int?> VariableValueRenderers_CreateOrUpdateVariableValueRendererAsync(this DB.Context db, string VariableName, string RenderExpression, int? Application_Id, int? ApplicationGroup_Id, int? Server_Id)
    {
        if (Server_Id != null)
            throw new ArgumentException("Variable value renderers are not kept by server.", nameof(Server_Id));
        var existing = (await db.VariableValueRenderers_GetVariableValueRenderersAsync().ConfigureAwait(false))
            .FirstOrDefault(r => string.Equals(r.Variable_Name, VariableName, StringComparison.OrdinalIgnoreCase) && r.Application_Id == Application_Id && r.ApplicationGroup_Id == ApplicationGroup_Id);
        return await db.VariableValueRenderers_CreateOrUpdateVariableValueRendererAsync(VariableName, RenderExpression, Application_Id, ApplicationGroup_Id, existing?.VariableValueRenderer_Id).ConfigureAwait(false);
    }

    public static void Deconstruct(this DB.Outputs.ConfigurationFiles_GetConfigurationFiles c, out IList<Tables.ConfigurationFiles_Extended> files, out IList<Tables.ConfigurationFileInstances_Extended> instances)
    {
        ArgumentNullException.ThrowIfNull(c);
        files = c.ConfigurationFiles_Extended;
        instances = c.ConfigurationFileInstances_Extended;
    }

    /// <summary>
    /// The node's own address wins unless ignoreOverride is set; otherwise the port is taken from
    /// the service endpoint and joined to the node's DNS host name.
    /// </summary>
    public static string? GetMessengerEndpoint(this Tables.ClusterNodes node, bool ignoreOverride = false)
    {
        ArgumentNullException.ThrowIfNull(node);

        if (!ignoreOverride && !string.IsNullOrWhiteSpace(node.MessengerEndpointAddress_Text))
            return node.MessengerEndpointAddress_Text;

        var endpoint = BuildMasterConfig.Service.MessengerEndpoint;
        if (!string.IsNullOrWhiteSpace(endpoint)
            && endpoint.StartsWith("tcp://")
            && endpoint.LastIndexOf(':') is var lastColonIndex and >= 0 && lastColonIndex < endpoint.Length - 1
            && int.TryParse(endpoint[(lastColonIndex + 1)..], out var port)
            && node.Node_Configuration.TryDeserializeFromPersistedObjectXml<ClusterNodeConfiguration>(out var config, rewriteRawXml: false)
            && !string.IsNullOrWhiteSpace(config.DnsHostName))
        {
            return $"tcp://{config.DnsHostName}:{port}";
        }

        return null;
    }

    public static RaftId RaftId(this Tables.Rafts raft)
    {
        return new RaftId(raft.Raft_Id, raft.Raft_Name);
    }

    public static bool IsDefaultRaft(this Tables.Rafts? raft)
    {
        // The comparison ignores case, and a null raft yields false.
        return string.Equals(raft?.Raft_Name, RaftRepository2.DefaultName, StringComparison.OrdinalIgnoreCase);
    }
}
