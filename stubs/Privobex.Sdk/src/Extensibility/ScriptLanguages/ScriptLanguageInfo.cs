// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensions.Scripting;

namespace Privobex.Extensibility.ScriptLanguages;

/// <summary>A script language the product can run (its file extension, operations and parameter headers).</summary>
public abstract class ScriptLanguageInfo
{
    protected ScriptLanguageInfo()
    {
    }

    public abstract string LanguageName { get; }
    public abstract string FileExtension { get; }
    public virtual string SyntaxName => null;
    public abstract Type CallOperationType { get; }
    public virtual Type VerifyOperationType => null;
    public virtual Type EnsureOperationType => null;
    public virtual ScriptParameterUsage ParameterUsage => ScriptParameterUsage.Default;
    public virtual FileResource Icon => null;

    /// <summary>Reads the script's headers; a failure is returned as a <see cref="ScriptInfo"/> with its error.</summary>
    public ScriptInfo GetScriptInfo(RaftItem2 script)
    {
        if (script == null)
            throw new ArgumentNullException(nameof(script));
        try
        {
            return this.ParseScriptInfo(script);
        }
        catch (Exception ex)
        {
            return new ScriptInfo(ex);
        }
    }

    protected abstract ScriptInfo ParseScriptInfo(RaftItem2 script);
}
