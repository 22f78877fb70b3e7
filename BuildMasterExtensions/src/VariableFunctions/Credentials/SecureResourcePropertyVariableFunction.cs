/*
 * Returns one property of a named secure resource as a string. The resource is looked up among all
 * secure resources by case-insensitive name. It is scoped to the context's project unless the name
 * carries a global:: prefix, and may be restricted to one resource type. The first matching row's
 * resource object is then searched by reflection for a persistent property of the given name.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.Documentation;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility;
using Privobex.Extensibility.SecureResources;
using Privobex.Extensibility.VariableFunctions;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Credentials
{
    [ScriptAlias("SecureResourceProperty")]
    [Description("the value of a specified secure resource property")]
    [Tag("credentials")]
    [Example("# InternalProGet is a ProGet Secure Resource\n"
        + "\n"
        + "set $host = $CredentialProperty(InternalProGet, ServerUrl);\n"
        + "\n"
        + "exec sometool.exe --host $host;\n")]
    [Note("This function should not be used when an alternative is available (such as a Resource property on an operation) since "
        + "it removes the convenience of Secure Resources. The primary use case is integrating with third-party "
        + "tools that only accept resources information as text, or for writing out values to configuration files.")]
    public sealed class SecureResourcePropertyVariableFunction : ScalarVariableFunction
    {
        [VariableFunctionParameter(0)]
        [ScriptAlias("resource")]
        [Description("The name of the resource to read.")]
        public string Resourcename { get; set; }

        [VariableFunctionParameter(1)]
        [ScriptAlias("property")]
        [Description("The name of the resource property to get.")]
        public string PropertyName { get; set; }

        [VariableFunctionParameter(2, Optional = true)]
        [ScriptAlias("type")]
        [Description("The type of the resource property to get.")]
        public SecureResourceType? ResourceType { get; set; }

        protected override object EvaluateScalar(IVariableFunctionContext context)
        {
            // Only resources whose application id equals this value match, so with no project in
            // context only resources with no application id are found.
            int? applicationId = context.ProjectId;

            if (this.Resourcename.StartsWith("global::", StringComparison.OrdinalIgnoreCase))
            {
                applicationId = null;
                // The eight-character prefix is cut off the property itself, so the stripped name
                // is what the later lookup and the error message use.
                this.Resourcename = this.Resourcename[8..];
            }

            var res = DB.SecureResources_GetSecureResources()
                .Where(r =>
                    r.Application_Id == applicationId
                    && r.SecureResource_Name.Equals(this.Resourcename, StringComparison.OrdinalIgnoreCase)
                );

            if (this.ResourceType != null)
            {
                res = res.Where(r => r.ResourceType_Code == SecureResourceTypeCode.FromEnum(this.ResourceType.Value));
            }
            else
            {
                // Without a type, rows with type code G sort first and so win when one name exists
                // under several types; LINQ ordering is stable, so other rows keep their order.
                res = res.OrderByDescending(r => r.ResourceType_Code == "G");
            }

            // Any and First each enumerate the query; an empty match throws here, before First
            // could fail.
            if (!res.Any())
            {
                throw new ExecutionFailureException("Could not find a Secure Resource named \"" + this.Resourcename + "\"; "
                    + "this error may occur if you renamed a resource, or the application "
                    + @"in context does not match any existing resources. To resolve, edit this item, property, or operation's "
                    + "configuration, ensure a valid credential for the application in context is selected, and then save.");
            }

            // Properties are read from the first matching row's resource and matched
            // case-insensitively by name.
            var resource = res.First().Resource;
            // A null resource object on the row also ends in the property-not-found error.
            var prop = resource?.GetType().GetPersistentProperties().FirstOrDefault(p => string.Equals(p.Name, this.PropertyName, StringComparison.OrdinalIgnoreCase));
            if (prop == null)
                throw new ExecutionFailureException(true, $"The specified resource property \"{this.PropertyName}\" was not found.");

            // The value is returned through ToString, and a null value stays null.
            return prop.GetValue(resource)?.ToString();
        }
    }
}
