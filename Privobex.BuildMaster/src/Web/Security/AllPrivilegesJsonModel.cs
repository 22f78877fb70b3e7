/*
 * Holds every role with its privileges as a JSON-serializable list of tasks for export and import.
 * The constructor builds the tasks from role-task and privilege rows, and Equals compares the task
 * lists without regard to order. ValidateForImport normalizes and checks an incoming model before
 * it is used.
 */
using Privobex.BuildMaster.Data.Tables;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Web.Security;

public sealed class AllPrivilegesJsonModel : IEquatable<AllPrivilegesJsonModel>
{
    [JsonProperty("tasks", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public TaskJsonModel[]? Tasks { get; set; }

    public AllPrivilegesJsonModel()
    {
    }
    public AllPrivilegesJsonModel(IList<RoleTasks_Extended> roleTasks, IList<Privileges_Extended> privileges)
    {
        // Rows are grouped by role id, name and description, then joined to privileges by role id.
        // A role with no privileges gets an empty array, and privileges for roles absent from
        // roleTasks are dropped.
        this.Tasks = [.. roleTasks
            .GroupBy(r => new { r.Role_Id, r.Role_Name, r.Role_Description })
            .GroupJoin(privileges, roleGroups => roleGroups.Key.Role_Id, p => p.Role_Id, (roleGroups, privs) => new TaskJsonModel(roleGroups.Key.Role_Name, roleGroups.Key.Role_Description, privs.ToArray(), [.. roleGroups]))];
    }

    public static bool Equals(AllPrivilegesJsonModel? model1, AllPrivilegesJsonModel? model2)
    {
        if (ReferenceEquals(model1, model2)) return true;
        if (model1 == null || model2 == null) return false;

        return AreEquivalent(model1.Tasks, model2.Tasks);
    }

    public bool Equals(AllPrivilegesJsonModel? other) => Equals(this, other);
    public override bool Equals(object? obj) => this.Equals(obj as AllPrivilegesJsonModel);
    /// <summary>
    /// Uses only the task count, which stays consistent with the order-insensitive Equals because
    /// equal models always have equal lengths.
    /// </summary>
    public override int GetHashCode() => this.Tasks?.Length ?? 0;

    public void Write(JsonTextWriter writer) => new JsonSerializer().Serialize(writer, this);
    public void Write(TextWriter writer, bool indent)
    {
        var jsonWriter = new JsonTextWriter(writer);
        jsonWriter.Formatting = indent ? Formatting.Indented : Formatting.None;
        this.Write(jsonWriter);
    }
    public override string ToString()
    {
        using var writer = new StringWriter();
        this.Write(writer, true);
        writer.Flush();
        return writer.ToString();
    }

    /// <summary>
    /// Order-insensitive comparison in which null counts as length 0, so null equals an empty
    /// array. Lengths must match, and each element of the first array must be found in the second
    /// by IEquatable equality.
    /// </summary>
    internal static bool AreEquivalent<T>(T[]? array1, T[]? array2) where T : IEquatable<T>
    {
        var count = array1?.Length ?? 0;
        if (count != (array2?.Length ?? 0))
            return false;

        if (count > 0)
        {
            foreach (var value in array1!)
            {
                if (Array.IndexOf(array2!, value) < 0)
                    return false;
            }
        }

        return true;
    }
    public void ValidateForImport()
    {
        Tasks ??= Array.Empty<TaskJsonModel>();
        // Names are checked before per-task validation, so a null entry is reported here instead
        // of failing inside the loop below.
        ValidateUniqueNames(Tasks);

        foreach (var task in Tasks)
            task.ValidateForImport();
    }

    private static void ValidateUniqueNames(TaskJsonModel[] items)
    {
        // Comparison ignores case, so "Deploy" and "deploy" count as duplicates.
        var hashSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in items)
        {
            if (item == null)
                throw new InvalidOperationException("Null value in list of tasks.");
            if (string.IsNullOrEmpty(item.Name))
                throw new InvalidOperationException("Missing name of task.");
            if (!hashSet.Add(item.Name))
                throw new InvalidOperationException("Duplicate task: " + item.Name);
        }
    }
}
