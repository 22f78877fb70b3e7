using Privobex.BuildMaster.SetupTemplates;
using Privobex.BuildMaster.SetupTemplates.Settings;
using Privobex.Serialization;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>Setup templates as the administration pages store them and the setup page loads them by name.</summary>
public sealed class SetupTemplateTests
{
    [Fact]
    public void StoredTemplateIsLoadedByNameAndRewrittenInPlace()
    {
        var name = "tmpl-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var template = new SetupTemplate { Title = "Web site", Configuration = new ApplicationConfigurationTemplate { DisplayIssues = false } };

        var id = DB.SetupTemplates_CreateOrUpdateSetupTemplate(name, Persistence.SerializeToPersistedObjectXml(template), false, null);
        var loaded = SetupTemplate.TryCreateFromName(name);
        Assert.Equal("Web site", loaded.Title);
        Assert.False(loaded.Configuration.DisplayIssues);
        Assert.Null(loaded.Configuration.DisplayPlans);

        template.Title = "Web site 2";
        DB.SetupTemplates_CreateOrUpdateSetupTemplate(name, Persistence.SerializeToPersistedObjectXml(template), true, id);
        Assert.Equal("Web site 2", SetupTemplate.TryCreateFromName(name).Title);
        Assert.Single(DB.SetupTemplates_GetSetupTemplates(), t => t.SetupTemplate_Name == name);
    }

    /// <summary>The edit page shows a template as JSON and saves what comes back; each setting keeps its kind.</summary>
    [Fact]
    public void SettingsReadBackFromTheirJsonAsTheirOwnKind()
    {
        var template = new SetupTemplate { Settings = { new PlanSetting { PlanName = "Build", RequiresEdit = true }, new TextTemplateSetting { TextTemplateName = "Notes", RequiresEdit = true }, new ConfigurationFileSetting { ConfigurationFileName = "web.config" } } };

        var settings = SetupTemplate.CreateFromJson(template.ToJson()).Settings;

        Assert.Equal("Build", Assert.IsType<PlanSetting>(settings[0]).PlanName);
        Assert.Equal("Notes", Assert.IsType<TextTemplateSetting>(settings[1]).TextTemplateName);
        Assert.Equal("web.config", Assert.IsType<ConfigurationFileSetting>(settings[2]).ConfigurationFileName);
    }
}
