using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Credentials_Extended, with the columns its readers use.
/// </summary>
public sealed partial class Credentials_Extended
{
    public YNIndicator AllowFunctionAccess_Indicator { get; set; }
    public int? Application_Id { get; set; }
    public string Application_Name { get; set; }
    public string Configuration_Xml { get; set; }
    public string CredentialType_Name { get; set; }
    public int Credential_Id { get; set; }
    public string Credential_Name { get; set; }
    public int? Environment_Id { get; set; }
    public string Environment_Name { get; set; }
    public string LegacyResourceCredentialType_Name { get; set; }
    /// <summary>The credentials read from Configuration_Xml, or null when it holds none.</summary>
    public Privobex.Extensibility.Credentials.SecureCredentials SecureCredentials => Privobex.Serialization.Persistence.TryDeserializeFromPersistedObjectXml<Privobex.Extensibility.Credentials.SecureCredentials>(this.Configuration_Xml, out var credentials) ? credentials : null;
}
