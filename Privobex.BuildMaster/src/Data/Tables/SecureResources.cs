namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of SecureResources, with the columns its readers use.
/// </summary>
public sealed partial class SecureResources
{
    public int? Application_Id { get; set; }
    public string Configuration_Xml { get; set; }
    public string Credential_Name { get; set; }
    /// <summary>The resource its Configuration_Xml holds, read anew on each call (null when there is none).</summary>
    public Privobex.Extensibility.SecureResources.SecureResource Resource => string.IsNullOrEmpty(this.Configuration_Xml) ? null : Privobex.Serialization.Persistence.DeserializeFromPersistedObjectXml<Privobex.Extensibility.SecureResources.SecureResource>(this.Configuration_Xml);
    public Privobex.Extensibility.SecureResources.SecureResourceType ResourceType => Domains.SecureResourceTypeCode.ToEnum(this.ResourceType_Code);
    public string ResourceType_Code { get; set; }
    public string SecureResource_Description { get; set; }
    public int SecureResource_Id { get; set; }
    public string SecureResource_Name { get; set; }
}
