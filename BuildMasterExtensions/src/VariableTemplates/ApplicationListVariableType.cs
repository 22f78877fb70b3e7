/*
 * Lists the names of the applications the web user context may view, optionally restricted to
 * chosen application groups, and renders a stored value as a logo plus a link.
 * EnumerateListValuesAsync filters the cached applications by group. It then asks WebUserContext
 * for one permission result per remaining application and keeps the granted ones by position.
 * CreateRenderer looks the value up in ApplicationCache and shows an error block when nothing is
 * found.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.VariableTemplates;
using Privobex.BuildMaster.Web.Security;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.Extensibility.VariableTemplates;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Extensibility.VariableTemplates;

[DisplayName("Applications")]
[Description("Applications configured in BuildMaster, optionally filtered by group")]
[Category("Applications")]
[PersistFrom("Privobex.BuildMaster.Extensibility.ListeVariableSources.ApplicationPrivobexListVariableSource,BuildMasterExtensions")]
[PersistFrom("Privobex.BuildMaster.Extensibility.ListVariableSources.ApplicationListVariableSource,BuildMasterExtensions")]
public sealed class ApplicationListVariableType : BuildMasterDynamicListVariableType
{
    [Persistent]
    [DisplayName("Application group filter")]
    [PlaceholderText("All application groups")]
    public string[]? ApplicationGroupFilter { get; set; }

    public override ISimpleControl? CreateRenderer(RuntimeValue value, VariableTemplateContext context)
    {
        // When the cache has no match, the raw value is shown in an error block instead of a link.
        var app = ApplicationCache.GetApplication(value.AsString());
        if (app == null)
            return new InfoBlock(value.AsString()) { Title = "Application not found", BlockType = InfoBlockType.Error };

        return new SimplePageControl(
            new Img("/resources/images/layout/logo.svg") { Style = "width: 14px; height: 14px;" },
            " ",
            new A($"/applications/{app.Application_Id}/overview", app.Application_Name)
        );
    }
    public override IAsyncEnumerable<string> EnumerateListValuesAsync(VariableTemplateContext context)
    {
        // A null or empty filter gives an empty set, which the Where below treats as no
        // restriction; group names compare case-insensitively, so "web" matches a group named
        // "Web".
        var appGroups = new HashSet<string>(this.ApplicationGroupFilter ?? [], System.StringComparer.OrdinalIgnoreCase);

        // The list is materialized so that privileges can be indexed by position against it.
        var apps = ApplicationCache.GetApplications(false)
            .Where(a => appGroups.Count == 0 || appGroups.Contains(a.ApplicationGroup_Name!))
            .ToList();

        // Each application gets a view-permission check scoped to its id; privileges[i] below
        // assumes one result per task, in the same order as apps.
        var privileges = WebUserContext.CanPerformTasks(apps.Select(a => new ScopedTask(BuildMasterSecuredTask.Applications_View, a.Application_Id, null, null)));

        return apps
            .Where((a, i) => privileges[i])
            .Select(a => a.Application_Name)
            .ToAsyncEnumerable();
    }
    public override RichDescription GetDescription()
    {
        if (this.ApplicationGroupFilter?.Length > 0)
            return new RichDescription(
                "Applications in ",
                new ListHilite(this.ApplicationGroupFilter),
                " groups."
            );

        return new RichDescription("Applications in all groups.");
    }
}
