/*
 * Holds a fixed set of string constants that other code can use as category labels. The class has
 * no methods, no instances and no state that changes, so nothing here depends on call order. Each
 * value is unique within the class. Most values follow the constant's name, split into lowercase
 * words joined by hyphens, so a new label is one more public const line.
 */
namespace Privobex.BuildMaster;


/// <summary>
/// Values are lowercase, hyphen-separated category labels. Because they are const, referencing
/// assemblies compile the strings in, so changing a value needs those assemblies rebuilt too.
/// </summary>
[Undisclosed]
public static class Tags
{
    public const string Actions = "actions";
    public const string Agents = "agents";
    /// <summary>
    /// ApplicationGroups shows the usual mapping: each capital inside the name starts a new
    /// hyphen-separated word, giving "application-groups".
    /// </summary>
    public const string ApplicationGroups = "application-groups";
    public const string Applications = "applications";
    public const string Approvals = "approvals";
    public const string Artifacts = "artifacts";
    public const string Audit = "audit";
    /// <summary>
    /// BuildMaster breaks that mapping, since its two capitalised words are joined with no hyphen.
    /// </summary>
    public const string BuildMaster = "buildmaster";
    /// <summary>
    /// Because "buildmaster" is a prefix of "buildmaster-api", comparing labels by prefix instead
    /// of by whole value would treat these two as the same label.
    /// </summary>
    public const string BuildMasterApi = "buildmaster-api";
    public const string Builds = "builds";
    public const string BuildSchedules = "build-schedules";
    public const string ChangeControls = "change-controls";
    public const string ChangeScripts = "change-scripts";
    public const string Cloud = "cloud";
    public const string Credentials = "credentials";
    public const string Configuration = "configuration";
    public const string ConfigurationFiles = "configuration-files";
    public const string ContinuousIntegration = "continuous-integration";
    public const string Dashboards = "dashboards";
    public const string Databases = "databases";
    public const string DeploymentPlans = "deployment-plans";
    public const string Deployments = "deployments";
    /// <summary>
    /// This is the one label that begins with a dot rather than a letter.
    /// </summary>
    public const string DotNet = ".net";
    public const string Email = "email";
    public const string Environments = "environments";
    public const string Errors = "errors";
    public const string Events = "events";
    public const string EventListeners = "event-listeners";
    public const string Executions = "executions";
    public const string Extensibility = "extensibility";
    public const string Files = "files";
    public const string Gadgets = "gadgets";
    public const string General = "general";
    /// <summary>
    /// Acronyms such as Http and Ldap follow the same lowercase rule, so their values carry no
    /// capitals at all.
    /// </summary>
    public const string Http = "http";
    public const string IssueTracking = "issue-tracking";
    public const string Java = "java";
    public const string Ldap = "ldap";
    public const string Licensing = "licensing";
    public const string Math = "math";
    public const string Notifiers = "notifiers";
    public const string Packages = "packages";
    public const string Predicates = "predicates";
    public const string Promotions = "promotions";
    public const string Proxy = "proxy";
    public const string Recipes = "recipes";
    public const string Releases = "releases";
    public const string Reports = "reports";
    public const string ScriptRepository = "script-repository";
    public const string Strings = "strings";
    public const string Security = "security";
    public const string ServerGroups = "server-groups";
    public const string Servers = "servers";
    /// <summary>
    /// Service is singular and Servers is plural, and the two values share only their first four
    /// letters, so they stay separate labels.
    /// </summary>
    public const string Service = "service";
    public const string SourceControl = "source-control";
    public const string StaticAnalysis = "static-analysis";
    public const string Triggers = "triggers";
    public const string UnitTests = "unit-tests";
    public const string Updates = "updates";
    public const string Users = "users";
    public const string Variables = "variables";
    public const string Windows = "windows";
    /// <summary>
    /// Pipelines and Containers come after the alphabetical run, so the order here is not
    /// meaningful.
    /// </summary>
    public const string Pipelines = "pipelines";
    public const string Containers = "containers";
}
