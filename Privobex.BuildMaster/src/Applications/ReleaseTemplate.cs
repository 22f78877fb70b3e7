using System.Collections.Generic;
using Newtonsoft.Json;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility.RaftRepositories;

namespace Privobex.BuildMaster.Applications;

/// <summary>
/// A release template: the pipeline and deployables a new release of an application starts from,
/// stored as JSON in a raft item.
/// </summary>
public sealed class ReleaseTemplate
{
    public string Name { get; set; }
    public string Pipeline { get; set; }
    public IList<ReleaseDeployableTemplate> Deployables { get; set; } = [];
    public DefaultDeployableOption DefaultDeployableOption { get; set; }
    public IList<TemplateVariable> ReleaseVariables { get; set; } = [];
    public IList<TemplateVariable> BuildVariables { get; set; } = [];
    public IList<TemplateVariable> DeploymentVariables { get; set; } = [];

    /// <summary>
    /// Loads a release template by name from the rafts the application sees; errors (an empty or
    /// unparsable name, a missing item, bad JSON) come back inside the results.
    /// </summary>
    public static ReleaseTemplateLoadResults LoadFromRaft(ApplicationId applicationId, string templateName)
    {
        if (string.IsNullOrEmpty(templateName))
            return new ReleaseTemplateLoadResults(new RaftItemId(RaftId.DefaultRaftId, applicationId, RaftItemType.ReleaseTemplate, "(empty)"), "The release template name is null or empty.");

        try
        {
            return LoadFromRaft(RaftItemId.Parse(RaftItemType.ReleaseTemplate, applicationId, templateName));
        }
        catch (Exception ex)
        {
            return new ReleaseTemplateLoadResults(new RaftItemId(RaftId.DefaultRaftId, applicationId, RaftItemType.ReleaseTemplate, templateName), ex.Message);
        }
    }

    public static ReleaseTemplateLoadResults LoadFromRaft(RaftItemId releaseTemplateId) => LoadFromRaftItem(RaftItems.GetItem(releaseTemplateId));

    public static ReleaseTemplateLoadResults LoadFromRaftItem(RaftItemLoadResults item)
    {
        if (!item.Exists)
            return new ReleaseTemplateLoadResults(item.RaftItemId, $"\"{item.RaftItemId.ItemName}\" was not found.");
        if (item.Item.ItemType != RaftItemType.ReleaseTemplate)
            return new ReleaseTemplateLoadResults(item, $"\"{item.ItemName}\" is a {item.Item.ItemType} and not a release template.");

        using var reader = item.Item.OpenTextReader();
        try
        {
            return new ReleaseTemplateLoadResults(item, JsonSerializer.CreateDefault().Deserialize<ReleaseTemplate>(new JsonTextReader(reader)));
        }
        catch (Exception ex)
        {
            return new ReleaseTemplateLoadResults(item, ex.Message);
        }
    }
}
