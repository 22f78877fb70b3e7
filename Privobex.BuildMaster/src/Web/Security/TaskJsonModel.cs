/*
 * Holds a task's name, description, attribute names and permissions as JSON, and leaves null
 * members out when it is serialized. One constructor builds it from task rows and privilege rows.
 * ValidateForImport prepares a deserialized instance: it turns null arrays into empty ones and
 * rejects null, blank, duplicate or conflicting entries. Equality compares names, attributes and
 * permissions without regard to order, and the hash uses only the name.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Web.Security
{
    public sealed class TaskJsonModel : IEquatable<TaskJsonModel>
    {
        [JsonProperty("name", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Name { get; set; }
        [JsonProperty("description", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Description { get; set; }
        [JsonProperty("attributes", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string[] Attributes { get; set; }
        [JsonProperty("permissions", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public PermissionJsonModel[] Permissions { get; set; }

        public TaskJsonModel()
        {
        }

        /// <summary>
        /// Attributes take each task row's Task_Name and skip nulls, so three rows with one null
        /// name give two attributes. Each privilege row becomes one PermissionJsonModel. Neither
        /// array argument may be null.
        /// </summary>
        public TaskJsonModel(
            string role_Name,
            string role_Description,
            Data.Tables.Privileges_Extended[] privileges_Extendeds,
            Data.Tables.RoleTasks_Extended[] roleTasks_Extendeds)
        {
            this.Name = role_Name;
            this.Description = role_Description;
            this.Attributes = roleTasks_Extendeds.Where(r => r.Task_Name != null).Select(r => r.Task_Name).ToArray();
            this.Permissions = privileges_Extendeds.Select(p => new PermissionJsonModel(p)).ToArray();
        }

        /// <summary>
        /// InternalEquals already compares names, attribute membership and permission membership.
        /// The later checks then repeat the name and attribute tests. Intersect yields distinct
        /// items, so {"a","a"} against {"a","b"} passes InternalEquals but gives an intersection
        /// count of 1 against a length of 2, and the method returns false.
        /// </summary>
        public static bool Equals(TaskJsonModel role1, TaskJsonModel role2)
        {
            if (!InternalEquals(role1, role2)) return false;
            if (object.ReferenceEquals(role1, role2)) return true;
            if (role1.Name != role2.Name) return false;

            int attLength = role1.Attributes?.Length ?? 0;
            if (attLength != (role2.Attributes?.Length ?? 0)) return false;
            if (attLength > 0 && role1.Attributes.Intersect(role2.Attributes).Count() != attLength) return false;

            return true;
        }
        public bool Equals(TaskJsonModel other) => TaskJsonModel.Equals(this, other);
        public override bool Equals(object obj) => this.Equals(obj as TaskJsonModel);
        /// <summary>
        /// Hashing on Name alone stays consistent with Equals, because equal models always share a
        /// name. A null name hashes to 0.
        /// </summary>
        public override int GetHashCode() => this.Name?.GetHashCode() ?? 0;

        public void ValidateForImport()
        {
            // Null arrays become empty so the validation helpers and the loop below need no null
            // guards.
            if (this.Attributes == null) this.Attributes = new string[0];
            if (this.Permissions == null) this.Permissions = new PermissionJsonModel[0];

            this.ValidateUniqueTasks(this.Attributes);
            this.ValidateUniquePermissions(this.Permissions);

            // Each permission is validated and then compared against the whole list. It never
            // matches itself, because its own Restrict is equal. Only another entry with the same
            // principal, user flag, environment, application and application group but the
            // opposite Restrict throws.
            foreach (var privilege in this.Permissions)
            {
                privilege.ValidateForImport();
                if (this.Permissions.Any(
                    p => p.PrincipalName == privilege.PrincipalName
                         && p.IsUser == privilege.IsUser
                         && p.EnvironmentName == privilege.EnvironmentName
                         && p.ApplicationName == privilege.ApplicationName
                         && p.ApplicationGroupName == privilege.ApplicationGroupName
                         && p.Restrict != privilege.Restrict))
                {
                    throw new InvalidOperationException(
                        $"Conflicting permission on Task \"{this.Name}\" for {(privilege.IsUser ? "user" : "group")} \"{privilege.PrincipalName}\"");
                }
            }
        }

        private void ValidateUniqueTasks(string[] items)
        {
            // Ordinal case-insensitive comparison, so "Deploy" and "deploy" count as duplicates.
            var set = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var i in items)
            {
                // Null is checked first so it gets its own message, which leaves the next check to
                // catch only the empty string.
                if (i == null) throw new InvalidOperationException("Null value in attribute list of task \"" + this.Name + "\".");
                if (string.IsNullOrEmpty(i)) throw new InvalidOperationException("Missing name of attribute  task \"" + this.Name + "\".");
                if (!set.Add(i)) throw new InvalidOperationException("Duplicate attribute for \"" + this.Name + "\": " + i);
            }
        }

        private void ValidateUniquePermissions(PermissionJsonModel[] items)
        {
            // This is a list, so Contains finds duplicates through PermissionJsonModel's Equals
            // without any hash codes. Each lookup scans every earlier entry.
            var set = new System.Collections.Generic.List<PermissionJsonModel>();
            foreach (var p in items)
            {
                if (p == null) throw new InvalidOperationException("Null value in list of permissions for task \"" + this.Name + "\".");
                if (string.IsNullOrEmpty(p.PrincipalName)) throw new InvalidOperationException("Missing principal name of permission task \"" + this.Name + "\".");
                if (set.Contains(p)) throw new InvalidOperationException("Duplicate permission for task \"" + this.Name + "\": " + p.PrincipalName);
                set.Add(p);
            }
        }

        /// <summary>
        /// Two nulls are equal through ReferenceEquals, and one null is not equal to a value.
        /// Arrays are compared by membership: the lengths must match and every item of the first
        /// must appear in the second. Order is therefore ignored, and a null array equals an empty
        /// one.
        /// </summary>
        internal static bool InternalEquals(TaskJsonModel value1, TaskJsonModel value2)
        {
            if (object.ReferenceEquals(value1, value2)) return true;
            if (value1 == null || value2 == null) return false;
            if (value1.Name != value2.Name) return false;

            int attLength = value1.Attributes?.Length ?? 0;
            if (attLength != (value2.Attributes?.Length ?? 0)) return false;
            if (attLength > 0)
            {
                foreach (var item in value1.Attributes)
                    if (!value2.Attributes.Contains(item)) return false;
            }

            int permLength = value1.Permissions?.Length ?? 0;
            if (permLength != (value2.Permissions?.Length ?? 0)) return false;
            if (permLength > 0)
            {
                foreach (var item in value1.Permissions)
                    if (!value2.Permissions.Contains(item)) return false;
            }

            return true;
        }
    }
}
