using Privobex.Serialization;

namespace Privobex.BuildMaster.Data;

public static partial class DB
{
    public sealed partial class Context
    {
        /// <summary>
        /// The form without a type code: the code is that of the resource's persisted type, as
        /// <see cref="Domains.SecureResourceTypeCode.FromType"/> gives it.
        /// </summary>
        public Task<int?> SecureResources_CreateOrUpdateSecureResourceAsync(string SecureResource_Name, string SecureResource_Description, int? Application_Id, string Configuration_Xml, string Credential_Name = null, int? SecureResource_Id = null)
            => this.SecureResources_CreateOrUpdateSecureResourceAsync(
                SecureResource_Name,
                SecureResource_Description,
                Application_Id,
                Domains.SecureResourceTypeCode.FromType(Persistence.DeserializeFromPersistedObjectXml(Configuration_Xml).GetType()),
                Configuration_Xml,
                Credential_Name,
                SecureResource_Id);
    }
}
