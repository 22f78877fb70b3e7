using System.IO;

namespace Privobex.BuildMaster.Extensibility.Scripting;

/// <summary>
/// A script type that reads a script's description and parameters from its text.
/// </summary>
public interface IScriptMetadataReader
{
    /// <summary>The script's metadata, or null when the text declares none.</summary>
    ScriptMetadata GetScriptMetadata(TextReader scriptText);
}
