using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Applications_Extended, with the columns its readers use.
/// </summary>
public sealed partial class Applications_Extended
{
    private string applicationConfigurationXml;
    private Applications.ApplicationConfiguration applicationConfiguration;

    public YNIndicator Active_Indicator { get; set; }
    public string ApplicationConfiguration_Xml
    {
        get => this.applicationConfigurationXml;
        set
        {
            this.applicationConfigurationXml = value;
            this.applicationConfiguration = null;
        }
    }
    /// <summary>
    /// The settings read from ApplicationConfiguration_Xml (defaults when none are stored), with
    /// AllowBuildMasterIssues the application's IssueTracking_AllowBuildMasterIssues_Indicator.
    /// </summary>
    public Applications.ApplicationConfiguration ApplicationConfiguration
    {
        get
        {
            if (this.applicationConfiguration == null)
            {
                this.applicationConfiguration = Applications.ApplicationConfiguration.TryParse(this.applicationConfigurationXml) ?? new();
                this.applicationConfiguration.AllowBuildMasterIssues = this.IssueTracking_AllowBuildMasterIssues_Indicator;
            }
            return this.applicationConfiguration;
        }
    }
    public int? ApplicationGroup_Id { get; set; }
    public string ApplicationGroup_Name { get; set; }
    public string Application_Description { get; set; }
    public int Application_Id { get; set; }
    public string Application_Name { get; set; }
    public string BuildNumber_Scheme_Name { get; set; }
    public string Deployables_Extended { get; set; }
    public string IssueTracking_CategoryIdList_Text { get; set; }
    public string IssueTracking_Filter_Configuration { get; set; }
    public int? IssueTracking_Provider_Id { get; set; }
    public DateTime? Issues_LastSynchronized_Date { get; set; }
    public string Raft_Name { get; set; }
    public string ReleaseNumber_Scheme_Name { get; set; }
    public YNIndicator ShowDeployables_Indicator { get; set; }
}
