// Replacement for the maker's security library: only the members this product calls.
namespace Privobex.Security;

/// <summary>A task together with the application, application group and environment it is asked for (null: any).</summary>
public readonly struct ScopedTask
{
    public ScopedTask(BuildMasterSecuredTask task, int? applicationId = null, int? applicationGroupId = null, int? environmentId = null)
    {
        this.Task = task;
        this.ApplicationId = applicationId;
        this.ApplicationGroupId = applicationGroupId;
        this.EnvironmentId = environmentId;
    }

    public ScopedTask(ProGetSecuredTask task, int? feedId = null) => throw new NotSupportedException($"{task} is a task of another product.");
    public ScopedTask(OtterSecuredTask task, int? environmentId = null) => throw new NotSupportedException($"{task} is a task of another product.");

    public BuildMasterSecuredTask Task { get; }
    public int? ApplicationId { get; }
    public int? ApplicationGroupId { get; }
    public int? EnvironmentId { get; }

    public static ScopedTask Create(BuildMasterSecuredTask task, int? ApplicationId = null, int? ApplicationGroupId = null, int? EnvironmentId = null) => new(task, ApplicationId, ApplicationGroupId, EnvironmentId);

    public override string ToString() => $"{this.Task} (application {this.ApplicationId?.ToString() ?? "any"}, group {this.ApplicationGroupId?.ToString() ?? "any"}, environment {this.EnvironmentId?.ToString() ?? "any"})";
}
