/*
 * Reads one property of a named secure credential and returns it as plain text. The credential is
 * resolved for the context's project and environment. The property is found by case-insensitive
 * name among the credential type's persistent properties. Encrypted properties are released only
 * when the stored credential record allows function access. The value is then converted to a
 * string, with secure strings and byte arrays decoded.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Security;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.VariableFunctions;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Credentials
{
    [ScriptAlias("SecureCredentialProperty")]
    [ScriptAlias("CredentialProperty")]
    [ScriptAlias("GetCredentialProperty")]
    [Description("the decrypted plain text value of a specified credentials property")]
    [Tag("credentials")]
    [Example("# JalvoRiaUser is a Username & Password Credentials with 'Allow encrypted properties...' checked\n"
        + "\n"
        + "set $username = $SecureCredentialProperty(JalvoRiaUser, Username);\n"
        + "set $password = $SecureCredentialProperty(JalvoRiaUser, Password);\n"
        + "\n"
        + "Log-Debug Executing sometool.exe -user $username -pass *****;\n"
        + "Exec sometool.exe -user $username -pass $password;\n")]
    [Note("This function should not be used when an alternative is available (such as a Credentials property on an operation) since "
        + "it removes the benefits and security provided by Secure Credentials. The primary use case is integrating with third-party "
        + "tools that only accept credentials as text, or for writing out environment-restricted values to configuration files.")]
    public sealed class SecureCredentialPropertyVariableFunction : ScalarVariableFunction
    {
        [VariableFunctionParameter(0)]
        [ScriptAlias("credential")]
        [Description("The name of the credential to read.")]
        public string CredentialName { get; set; }

        [VariableFunctionParameter(1)]
        [ScriptAlias("property")]
        [Description("The name of the credential property to get. If the property is encrypted, the credential itself "
            + "must be configured to allow the value to be extracted, otherwise the function call will fail at run time.")]
        public string PropertyName { get; set; }

        protected override object EvaluateScalar(IVariableFunctionContext context)
        {
            // One resolution context serves both for creating the credential and for the later
            // lookup of its stored record, so both see the same project and environment.
            var resolutionContext = new CredentialResolutionContext(context.ProjectId, context.EnvironmentId);
            var creds = SecureCredentials.TryCreate(this.CredentialName, resolutionContext);
            if (creds == null)
            {
                throw new ExecutionFailureException("Could not find a Secure Credentials named \"" + this.CredentialName + "\"; "
                    + "this error may occur if you renamed a credential, or the application or environment in context does not match any "
                    + @"existing credentials. To resolve, edit this item, property, or operation's configuration, ensure a valid credential "
                    + "for the application/environment in context is selected, and then save.");
            }

            // Reflection over the concrete credential type finds the property, so any persistent
            // property of that type can be read by name.
            var prop = creds.GetType().GetPersistentProperties().FirstOrDefault(p => string.Equals(p.Name, this.PropertyName, StringComparison.OrdinalIgnoreCase));
            if (prop == null)
                throw new ExecutionFailureException(true, $"The specified credential property \"{this.PropertyName}\" was not found.");

            // Unencrypted properties skip this check and are returned whatever the credential's
            // access setting is.
            if (prop.GetCustomAttribute<PersistentAttribute>().Encrypted)
            {
                // A name containing :: is compared with each credential's qualified name, any
                // other name with its short name; a missing record, or an indicator that is not
                // true, makes the check below throw.
                var creditem = DB.Credentials_GetCredential(SDK.GetCredentials(resolutionContext).FirstOrDefault(c => this.CredentialName.Contains("::") ? c.QualifiedName == this.CredentialName : c.Name == this.CredentialName)?.Id);
                if (creditem?.AllowFunctionAccess_Indicator != true)
                    throw new ExecutionFailureException(true, $"The specified credential property \"{this.PropertyName}\" is marked as encrypted and the \"{this.CredentialName}\" credential is not configured to allow access to encrypted values.");
            }

            return this.ConvertValue(prop.GetValue(creds));
        }

        /// <summary>
        /// Turns a property value into text: secure strings are unprotected, byte arrays are
        /// decoded as UTF-8 and then zeroed, null stays null, and other values use ToString.
        /// </summary>
        private string ConvertValue(object value)
        {
            if (value is SecureString ss)
                return AH.Unprotect(ss);
            else if (value is byte[] ba)
            {
                var s = PrivobexLib.UTF8Encoding.GetString(ba);
                // The byte array is cleared once its text has been taken, so the decoded bytes do
                // not remain in it.
                Array.Clear(ba, 0, ba.Length);
                return s;
            }
            else if (value == null)
                return null;
            else
                return value.ToString();
        }
    }
}
