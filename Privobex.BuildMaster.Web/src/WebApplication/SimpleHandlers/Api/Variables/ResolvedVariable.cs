/*
 * Identifies one variable by name plus the optional server, role, environment, application and
 * application-group ids that scope it, built from a Variables row or from raw values. Equality
 * compares the name case-insensitively and each scope id exactly, with a hash on the name alone,
 * so instances can key sets and dictionaries. WriteValueAsync creates or updates the stored value
 * for exactly that scope.
 */
using System;
using System.Dynamic;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web;
using Privobex.Data;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api.Variables
{
    internal sealed class ResolvedVariable : IEquatable<ResolvedVariable>
    {
        public ResolvedVariable(Privobex.BuildMaster.Data.Tables.Variables v)
        {
            this.Name = v.Variable_Name;
            this.ServerId = v.Server_Id;
            this.RoleId = v.ServerRole_Id;
            this.EnvironmentId = v.Environment_Id;
            this.ApplicationId = v.Application_Id;
            this.ApplicationGroupId = v.ApplicationGroup_Id;
        }
        public ResolvedVariable(string name, int? serverId, int? roleId, int? environmentId, int? applicationId, int? applicationGroupId)
        {
            this.Name = name;
            this.ServerId = serverId;
            this.RoleId = roleId;
            this.EnvironmentId = environmentId;
            this.ApplicationId = applicationId;
            this.ApplicationGroupId = applicationGroupId;
        }

        public string Name { get; }
        public int? ServerId { get; }
        public int? RoleId { get; }
        public int? EnvironmentId { get; }
        public int? ApplicationId { get; }
        public int? ApplicationGroupId { get; }
        public int? ProjectId { get; }

        /// <summary>
        /// Two nulls are equal and one null is not; the lifted == on the ids makes null equal only
        /// null, so a variable scoped to server 3 differs from an unscoped one of the same name.
        /// </summary>
        public static bool Equals(ResolvedVariable left, ResolvedVariable right)
        {
            if (ReferenceEquals(left, right))
                return true;
            else if (left == null || right == null)
                return false;

            return string.Equals(left.Name, right.Name, StringComparison.OrdinalIgnoreCase)
                && left.ServerId == right.ServerId
                && left.RoleId == right.RoleId
                && left.EnvironmentId == right.EnvironmentId
                && left.ApplicationId == right.ApplicationId
                && left.ApplicationGroupId == right.ApplicationGroupId
                && left.ProjectId == right.ProjectId;
        }

        public bool Equals(ResolvedVariable other) => Equals(this, other);
        public override bool Equals(object obj) => this.Equals(obj as ResolvedVariable);
        /// <summary>
        /// Hashes only the name, ignoring case, which is consistent with Equals: Foo and FOO under
        /// different scopes share a hash but still compare unequal.
        /// </summary>
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name ?? string.Empty);
        public Task WriteValueAsync(DB.Context db, string value, bool sensitive)
        {
            value = value ?? string.Empty;

            string type;
            // The type comes from the prefix: @(a, b) is stored as a vector, %(k: v) as a map, and
            // anything else, including a null turned into an empty string, as a scalar.
            if (value.StartsWith("@("))
            {
                type = VariableValueType.Vector;
            }
            else if (value.StartsWith("%("))
            {
                type = VariableValueType.Map;
            }
            else
            {
                type = VariableValueType.Scalar;
            }

            // The value is stored as UTF-8 bytes with evaluation switched off, and the database
            // task is returned without awaiting.
            return db.Variables_CreateOrUpdateVariableAsync(
                Name,
                type,
                PrivobexLib.UTF8Encoding.GetBytes(value),
                Environment_Id: this.EnvironmentId,
                ServerRole_Id: this.RoleId,
                Server_Id: this.ServerId,
                ApplicationGroup_Id: this.ApplicationGroupId,
                Application_Id: this.ApplicationId,
                Sensitive_Indicator: (YNIndicator)sensitive,
                EvaluateVariables_Indicator: (YNIndicator)false
            );
        }
    }
}
