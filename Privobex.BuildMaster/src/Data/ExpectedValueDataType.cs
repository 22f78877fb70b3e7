namespace Privobex.BuildMaster.Data;

/// <summary>
/// The kind of value a setting expects, which the editor validates the entered text against.
/// </summary>
public enum ExpectedValueDataType
{
    String,
    Integer,
    Double,
    Date
}
