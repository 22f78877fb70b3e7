using Privobex.BuildMaster.Data.Tables;
using Privobex.Extensibility.Credentials;

namespace Privobex.BuildMaster
{
    public static partial class Factory
    {
        /// <summary>The resource credentials a stored row describes (its type and name; scoped to its own environment and application, not inherited).</summary>
        public static ResourceCredentials CreateResourceCredentials(Credentials_Extended c)
        {
            if (c == null)
                throw new ArgumentNullException(nameof(c));

            return ResourceCredentials.Create(c.LegacyResourceCredentialType_Name, c.Credential_Name, c.Environment_Id, c.Application_Id, false);
        }
    }
}
