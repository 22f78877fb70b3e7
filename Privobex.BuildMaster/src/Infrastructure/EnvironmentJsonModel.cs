/*
 * Maps an environment row to its JSON form, adding a parent environment name to the name and
 * variables kept by `InfrastructureModelBase`. The parent setter records that a value was
 * assigned, so a parent explicitly set to null can be told apart from one never touched.
 * Newtonsoft.Json runs that setter only when "parentName" is present in the input. Equality adds
 * the parent name to the base comparison, and import validation checks the parent name.
 */
using System;
using Privobex.BuildMaster.Data.Tables;
using Privobex.ExecutionEngine;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Infrastructure
{
    using Variables = Privobex.BuildMaster.Data.Tables.Variables; // the product namespace Variables hides the type
    public sealed class EnvironmentJsonModel : InfrastructureModelBase, IEquatable<EnvironmentJsonModel>
    {
        /// <summary>
        /// `ValidateForImport` writes this field directly, so clearing an empty parent there leaves
        /// `ParentEnvironmentSet` unchanged.
        /// </summary>
        string parentEnvironmentName;

        public EnvironmentJsonModel()
        {
        }
        /// <summary>
        /// Passes null for the variables.
        /// </summary>
        public EnvironmentJsonModel(Environments_Extended environment)
            : this(environment, null)
        {
        }
        public EnvironmentJsonModel(Environments_Extended environment, System.Collections.Generic.IEnumerable<Variables> variables)
            : base(environment.Environment_Name, variables)
        {
            // `Id` and the parent are copied from the row, and assigning the parent through the
            // property marks it as set.
            this.Id = environment.Environment_Id;
            this.ParentEnvironmentName = environment.Parent_Environment_Name;
        }

        /// <summary>
        /// `DefaultValueHandling.Ignore` leaves "parentName" out of the output when the parent is
        /// null.
        /// </summary>
        [JsonProperty("parentName", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ParentEnvironmentName
        {
            get => this.parentEnvironmentName;
            set
            {
                this.parentEnvironmentName = value;
                this.ParentEnvironmentSet = true;
            }
        }
        [JsonIgnore]
        public bool ParentEnvironmentSet { get; private set; }
        /// <summary>
        /// The parent names are compared by ordinal and case-sensitively, unlike the
        /// case-insensitive name checks in import validation.
        /// </summary>
        public static bool Equals(EnvironmentJsonModel environment1, EnvironmentJsonModel environment2)
        {
            if (!InternalEquals(environment1, environment2))
                return false;

            if (environment1.ParentEnvironmentName != environment2.ParentEnvironmentName)
                return false;

            return true;
        }
        public bool Equals(EnvironmentJsonModel other)
        {
            return Equals(this, other);
        }
        public override bool Equals(object obj)
        {
            return this.Equals(obj as EnvironmentJsonModel);
        }
        public override int GetHashCode()
        {
            // The hash depends only on `Name`, so environments that differ only in parent or
            // variables share a hash.
            return this.Name?.GetHashCode() ?? 0;
        }
        /// <summary>
        /// Runs the base checks first. A parent that is present must be a legal variable name and
        /// must not equal the environment's own name.
        /// </summary>
        public override void ValidateForImport()
        {
            base.ValidateForImport();

            if (!string.IsNullOrEmpty(this.ParentEnvironmentName))
            {
                if (!RuntimeVariableName.IsLegalVariableName(this.ParentEnvironmentName))
                    throw new InvalidOperationException("Invalid characters in parent environment name: " + this.ParentEnvironmentName);
                // This check ignores case, so a parent whose name differs only in case is also caught
                // here.
                if (string.Equals(this.Name, this.ParentEnvironmentName, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException("Environment " + this.Name + " cannot be its own parent.");
            }
            else
            {
                // Normalizes an empty parent to null, so later code sees a single "no parent"
                // value.
                this.parentEnvironmentName = null;
            }
        }
    }
}
