namespace Privobex.BuildMaster.Extensibility.Scripting;

/// <summary>
/// A parameter a script's text declares; a null member means the text says nothing of it.
/// </summary>
[Serializable]
public sealed class ScriptParameterMetadata
{
    public string Name { get; set; }
    public string Description { get; set; }
    public string DefaultValue { get; set; }
    /// <summary>One of <see cref="Data.Domains.ScriptParameterTypes"/>.</summary>
    public string InputTypeCode { get; set; }
}
