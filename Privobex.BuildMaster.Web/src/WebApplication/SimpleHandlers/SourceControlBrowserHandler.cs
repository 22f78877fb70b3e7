/*
 * Answers tree-browser requests with a JSON array of child folders, each shaped { text, id,
 * children: true }. A request without a form "type" browses a saved source control provider, found
 * by id or by name and run on its configured server or locally. A request with a type creates that
 * type as an IPathBrowser and feeds it the posted component JSON. Properties missing from that
 * JSON fall back to extension configuration variables. Bad input is reported by throwing
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.Providers.SourceControl;
using Privobex.BuildMaster.Variables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Extensibility;
using Privobex.Web;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Privobex.Web.Plans.ArgumentEditors;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers;

[CanonicalUrl("/_h/scm-browser")]
public class SourceControlBrowserHandler : SimpleAsyncHandler
{
    protected override string ResponseContentType => "application/json";

    /// <summary>
    /// Whether the "type" form field is present is the only thing that decides which of the two
    /// paths runs.
    /// </summary>
    protected override async Task ProcessRequestAsync(HttpContext context)
    {
        if (string.IsNullOrEmpty(context.Request.Form["type"]))
        {
            await ProcessProviderRequest(context);
        }
        else
            await ProcessComponentRequestAsync(context);
    }

    /// <summary>
    /// Requires a non-empty component JSON and a type name that Type.GetType resolves. The type
    /// must also be creatable by Activator.CreateInstance, which needs a parameterless constructor.
    /// </summary>
    private static async Task ProcessComponentRequestAsync(HttpContext context)
    {
        var path = context.Request.Form["path"];
        var type = context.Request.Form["type"];
        var component = context.Request.Form["component"];
        var applicationId = AH.ParseInt(context.Request.Form["applicationId"]);

        JObject? jsonObject = null;

        if (string.IsNullOrEmpty(component))
        {
            throw new InvalidOperationException("A component JSON object is required.");
        }
        else
        {
            jsonObject = JObject.Parse(component);
        }

        var typeObj = Type.GetType(type, false);
        if (typeObj is null)
        {
            throw new InvalidOperationException($"Type '{type ?? "<null>"}' was not found, cannot browse paths.");
        }

        // Checking assignability first means a type that is not an IPathBrowser is never
        // constructed.
        if (!typeof(IPathBrowser).IsAssignableFrom(typeObj) || Activator.CreateInstance(typeObj) is not IPathBrowser browser)
        {
            throw new InvalidOperationException($"Type '{type}' is not an instance of {nameof(IPathBrowser)}.");
        }

        var extConfigVars = GetExtensionConfigurationVariableDictionary(applicationId);

        var paths = await browser.GetPathInfosAsync(path, new ScmPathComponentConfiguration(jsonObject, applicationId, extConfigVars));

        var serializer = JsonSerializer.CreateDefault();

        // Every node is sent with children set to true, so the tree shows each folder as
        // expandable until it is browsed. The id carries the entry's full path.
        serializer.Serialize(context.Response.Output, paths.Select(entry => new { text = entry.DisplayName, id = entry.FullPath, children = true }));
    }

    /// <summary>
    /// For each extension variable, takes the first configuration value whose Application_Id
    /// matches, or the first of any when no application id is given. The value is decoded from
    /// UTF-8 and passed with DefaultValue to AH.CoalesceString. Keys ignore letter case, so a later
    /// variable with the same name overwrites an earlier one.
    /// </summary>
    private static IReadOnlyDictionary<string, string> GetExtensionConfigurationVariableDictionary(int? applicationId)
    {
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var v in ExtensionConfigurationVariable.GetAllExtensionVariables())
        {
            result[v.Name] = AH.CoalesceString(PrivobexLib.UTF8Encoding.GetString(v.GetConfigurationVariables().FirstOrDefault(c => !applicationId.HasValue || c.Application_Id == applicationId)?.Variable_Value ?? new byte[0]), v.DefaultValue);
        }
        return result;
    }

    private static async Task ProcessProviderRequest(HttpContext context)
    {
        string providerName = context.Request.Form["provider"];
        string path = context.Request.Form["path"];
        var providerId = AH.ParseInt(context.Request.Form["providerId"]);

        // A provider id takes priority over the name. Without an id, the name is matched
        // case-insensitively among the source control providers only.
        var provider = providerId.HasValue
            ? (await new DB.Context(false).Providers_GetProviderAsync(providerId))
            : (await new DB.Context(false).Providers_GetProvidersAsync(ProviderTypes.SourceControl)).FirstOrDefault(p => p.Provider_Name.Equals(providerName, StringComparison.OrdinalIgnoreCase));

        // A missing id is rewritten as, for example, "(ID=7)" so the error message below names
        // what was requested.
        if (provider is null && providerId.HasValue)
        {
            providerName = string.Format("(ID={0})", providerId);
        }

        if (provider is null)
            throw new InvalidOperationException($"Source control provider \"{providerName}\" was not found.");

        // A provider with no execution server runs on a local agent.
        BuildMasterAgent agent = provider.ExecuteOn_Server_Id == null
            ? BuildMasterAgent.CreateLocalAgent()
            : BuildMasterAgent.Create(provider.ExecuteOn_Server_Id.Value);

        // The provider is disposed when the method ends, after serialization. Only subdirectories
        // are listed, never files, and a missing Name falls back to the path.
        using var scm = Privobex.BuildMaster.Util.Providers.CreateProviderFromId<SourceControlProviderBase>(provider.Provider_Id, agent, true);
        var serializer = JsonSerializer.CreateDefault();
        serializer.Serialize(context.Response.Output, scm.GetDirectoryEntryInfo(path).SubDirectories.Select(entry => new { text = entry.Name ?? entry.Path, id = entry.Path, children = true }));
    }

    /// <summary>
    /// Adapts the posted component JSON to IComponentConfiguration. Lookup goes to the JSON
    /// property first, then to the case-insensitive extension variables, and finally to an empty
    /// string. Returning itself as EditorContext lets path editors read the application id as
    /// ProjectId.
    /// </summary>
    private sealed class ScmPathComponentConfiguration : IComponentConfiguration, IBrowsablePathEditorContext
    {
        private readonly JObject? jsonObject;
        private readonly int? applicationId;
        private readonly IReadOnlyDictionary<string, string> extensionConfigurationVars;

        public ScmPathComponentConfiguration(JObject? jsonObject, int? applicationId, IReadOnlyDictionary<string, string> extensionConfigurationVars)
        {
            this.jsonObject = jsonObject;
            this.applicationId = applicationId;
            this.extensionConfigurationVars = extensionConfigurationVars;
        }

        ComponentConfigurationValue IComponentConfiguration.this[string propertyName]
        {
            get
            {
                var value = this.jsonObject?.GetValue(propertyName)?.ToString();
                if (value == null)
                {
                    value = this.extensionConfigurationVars.GetValueOrDefault(propertyName) ?? "";
                }

                return new ComponentConfigurationValue(value);
            }
        }
        int? IBrowsablePathEditorContext.ProjectId => this.applicationId;
        object IComponentConfiguration.EditorContext => this;
    }
}
