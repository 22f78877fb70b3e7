/*
 * Copies a secure resource's name, description, configuration and credential name as strings for
 * export; the empty constructor serves deserialization.
 */
using Privobex.BuildMaster.Data.Tables;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

[JsonObject]
public sealed class ExportedSecureResource
{
    public ExportedSecureResource()
    {
    }
    public ExportedSecureResource(SecureResources r)
    {
        this.Name = r.SecureResource_Name;
        this.Description = r.SecureResource_Description;
        // Config receives the stored Configuration_Xml string as-is.
        this.Config = r.Configuration_Xml;
        // The credential is carried only by name; no credential fields are copied here.
        this.CredentialName = r.Credential_Name;
    }
    public string Name { get; set; }
    public string Config { get; set; }
    public string Description { get; set; }
    public string CredentialName { get; set; }
}
