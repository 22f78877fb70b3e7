namespace Privobex.BuildMaster.Extensibility.Scripting;

/// <summary>
/// What a script's text declares about itself; a null member means the text says nothing of it.
/// </summary>
public sealed class ScriptMetadata
{
    public string Description { get; set; }
    public IEnumerable<ScriptParameterMetadata> Parameters { get; set; }
}
