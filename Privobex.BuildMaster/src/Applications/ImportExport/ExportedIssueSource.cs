/*
 * Holds an issue source's name, configuration and last pull date as a serializable export record
 * copied from the extended table row, and a missing pull date stays null.
 */
using Privobex.BuildMaster.Data.Tables;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

#nullable enable

[JsonObject]
public sealed class ExportedIssueSource
{
    public ExportedIssueSource()
    {
    }
    public ExportedIssueSource(IssueSources_Extended s)
    {
        this.Name = s.IssueSource_Name;
        this.Config = s.IssueSource_Configuration;
        this.LastPullDate = s.Last_Pull_Date?.GetDateTimeOffset();
    }

    public string? Name { get; set; }

    public string? Config { get; set; }

    public DateTimeOffset? LastPullDate { get; set; }
}
