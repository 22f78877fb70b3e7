namespace Privobex.BuildMaster.Extensibility.Scripting;

/// <summary>
/// The name, description and library code ("sh", "powershell") of a script type, as the script import
/// page finds the type by the code it is given.
/// </summary>
public sealed class ScriptTypePropertiesAttribute : ExtensionPropertiesAttribute
{
    public ScriptTypePropertiesAttribute(string name, string description, string scriptTypeCode)
        : base(name, description)
    {
        this.ScriptTypeCode = scriptTypeCode;
    }

    public string ScriptTypeCode { get; }
}
