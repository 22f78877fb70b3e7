using System.Collections.Generic;
using System.Threading.Tasks;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        partial class Context
        {
            /// <summary>Calls dbo.Credentials_CreateOrUpdateCredential stored procedure.</summary>
            /// <param name="Credential_Name">Will be matched based on equality.</param>
            /// <param name="Environment_Id">Will be matched based on equality.</param>
            /// <param name="Application_Id">Will be matched based on equality.</param>
            /// <param name="LegacyResourceCredentialType_Name">Will be matched based on equality.</param>
            /// <param name="Configuration_Xml">Will be matched based on equality.</param>
            /// <param name="AllowFunctionAccess_Indicator">Will be matched based on equality.</param>
            /// <param name="Credential_Id">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public int? Credentials_CreateOrUpdateCredential(string Credential_Name, int? Environment_Id, int? Application_Id, string LegacyResourceCredentialType_Name, string Configuration_Xml, YNIndicator? AllowFunctionAccess_Indicator, int? Credential_Id = default(int?))
            {
                var args = ArgFactory.Credentials_CreateOrUpdateCredential(Credential_Name, Environment_Id, Application_Id, LegacyResourceCredentialType_Name, Configuration_Xml, AllowFunctionAccess_Indicator, Credential_Id);
                // The 6 is the zero-based position of Credential_Id among the seven arguments
                // (Credential_Name is 0 … Credential_Id is 6). Changing the argument order means
                // moving this index.
                return this.ExecuteScalar<int?>("Credentials_CreateOrUpdateCredential", args, 6);
            }
            /// <summary>Calls dbo.Credentials_CreateOrUpdateCredential stored procedure.</summary>
            /// <param name="Credential_Name">Will be matched based on equality.</param>
            /// <param name="Environment_Id">Will be matched based on equality.</param>
            /// <param name="Application_Id">Will be matched based on equality.</param>
            /// <param name="LegacyResourceCredentialType_Name">Will be matched based on equality.</param>
            /// <param name="Configuration_Xml">Will be matched based on equality.</param>
            /// <param name="AllowFunctionAccess_Indicator">Will be matched based on equality.</param>
            /// <param name="Credential_Id">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Task<int?> Credentials_CreateOrUpdateCredentialAsync(string Credential_Name, int? Environment_Id, int? Application_Id, string LegacyResourceCredentialType_Name, string Configuration_Xml, YNIndicator? AllowFunctionAccess_Indicator, int? Credential_Id = default(int?))
            {
                var args = ArgFactory.Credentials_CreateOrUpdateCredential(Credential_Name, Environment_Id, Application_Id, LegacyResourceCredentialType_Name, Configuration_Xml, AllowFunctionAccess_Indicator, Credential_Id);
                // This must use the same index 6 as the synchronous overload.
                return this.ExecuteScalarAsync<int?>("Credentials_CreateOrUpdateCredential", args, 6);
            }

            /// <summary>Calls dbo.Credentials_DeleteCredential stored procedure.</summary>
            /// <param name="Credential_Id">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public void Credentials_DeleteCredential(int? Credential_Id)
            {
                var args = ArgFactory.Credentials_DeleteCredential(Credential_Id);
                this.ExecuteNonQuery("Credentials_DeleteCredential", args);
            }
            /// <summary>Calls dbo.Credentials_DeleteCredential stored procedure.</summary>
            /// <param name="Credential_Id">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Task Credentials_DeleteCredentialAsync(int? Credential_Id)
            {
                var args = ArgFactory.Credentials_DeleteCredential(Credential_Id);
                return this.ExecuteNonQueryAsync("Credentials_DeleteCredential", args);
            }

            /// <summary>Calls dbo.Credentials_GetCredential stored procedure.</summary>
            /// <param name="Credential_Id">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Tables.Credentials_Extended Credentials_GetCredential(int? Credential_Id)
            {
                var args = ArgFactory.Credentials_GetCredential(Credential_Id);
                // A single row is expected, mapped to Credentials_Extended rather than a list.
                return this.ExecuteRow<Tables.Credentials_Extended>("Credentials_GetCredential", args);
            }
            /// <summary>Calls dbo.Credentials_GetCredential stored procedure.</summary>
            /// <param name="Credential_Id">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Task<Tables.Credentials_Extended> Credentials_GetCredentialAsync(int? Credential_Id)
            {
                var args = ArgFactory.Credentials_GetCredential(Credential_Id);
                return this.ExecuteRowAsync<Tables.Credentials_Extended>("Credentials_GetCredential", args);
            }

            /// <summary>Calls dbo.Credentials_GetCredentialByName stored procedure.</summary>
            /// <param name="Credential_Name">Will be matched based on equality.</param>
            /// <param name="Application_Id">Will be matched based on equality.</param>
            /// <param name="Environment_Id">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Tables.Credentials_Extended Credentials_GetCredentialByName(string Credential_Name, int? Application_Id = default(int?), int? Environment_Id = default(int?))
            {
                var args = ArgFactory.Credentials_GetCredentialByName(Credential_Name, Application_Id, Environment_Id);
                // Application_Id and Environment_Id are optional and are sent as null when
                // omitted. The same Credential_Name can therefore be looked up with different
                // scopes.
                return this.ExecuteRow<Tables.Credentials_Extended>("Credentials_GetCredentialByName", args);
            }
            /// <summary>Calls dbo.Credentials_GetCredentialByName stored procedure.</summary>
            /// <param name="Credential_Name">Will be matched based on equality.</param>
            /// <param name="Application_Id">Will be matched based on equality.</param>
            /// <param name="Environment_Id">Will be matched based on equality.</param>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Task<Tables.Credentials_Extended> Credentials_GetCredentialByNameAsync(string Credential_Name, int? Application_Id = default(int?), int? Environment_Id = default(int?))
            {
                var args = ArgFactory.Credentials_GetCredentialByName(Credential_Name, Application_Id, Environment_Id);
                return this.ExecuteRowAsync<Tables.Credentials_Extended>("Credentials_GetCredentialByName", args);
            }

            /// <summary>Calls dbo.Credentials_GetCredentials stored procedure.</summary>
            /// <exception cref="SqlException">SQL server error.</exception>
            public IEnumerable<Tables.Credentials_Extended> Credentials_GetCredentials()
            {
                // The procedure takes no filters, so every row it returns is mapped.
                return this.EnumerateTable<Tables.Credentials_Extended>("Credentials_GetCredentials", ArgFactory.Credentials_GetCredentials());
            }
            /// <summary>Calls dbo.Credentials_GetCredentials stored procedure.</summary>
            /// <exception cref="SqlException">SQL server error.</exception>
            public Task<IList<Tables.Credentials_Extended>> Credentials_GetCredentialsAsync()
            {
                return this.ExecuteTableAsync<Tables.Credentials_Extended>("Credentials_GetCredentials", ArgFactory.Credentials_GetCredentials());
            }
        }
    }
}
