namespace Privobex.BuildMaster.Extensibility.Scripting;

/// <summary>
/// What a script's text declares about itself; a null member means the text says nothing of it.
/// </summary>
[Serializable]
public sealed class ScriptMetadata
{
    public string Name { get; set; }
    public string Description { get; set; }
    public IList<ScriptParameterMetadata> Parameters { get; set; }
}
