/*
 * Resolves Script raft items to a script language, using the text after the last dot in the item
 * name matched against the registered script languages, and asks that language for the script's
 * ScriptInfo. The GetScriptInfo overloads chain from item id to load result to item. Wrong types,
 * missing items and unknown extensions are returned as a ScriptInfo holding an ArgumentException
 * instead of being thrown; only null arguments throw. The extension methods read the preferred
 * alias of each language's call, verify and ensure operation types.
 */
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.RaftRepositories;
using Privobex.Extensibility;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.ScriptLanguages;

namespace Privobex.BuildMaster.Rafts;

public static class Scripting
{
    /// <summary>
    /// Checks the type on the id before loading, so non-script ids never reach a raft.
    /// </summary>
    public static ScriptInfo GetScriptInfo(RaftItemId scriptId)
    {
        ArgumentNullException.ThrowIfNull(scriptId);
        
        if(scriptId.ItemType != RaftItemType.Script)
        {
            return new ScriptInfo(new ArgumentException($"{scriptId.ItemName} is a {scriptId.ItemType}; expected {RaftItemType.Script}"));
        }

        return GetScriptInfo(RaftItems.GetItem(scriptId));
    }
    public static ScriptInfo GetScriptInfo(RaftItemLoadResults itemLoadResults)
    {
        if (!itemLoadResults.Exists)
        {
            return new ScriptInfo(new ArgumentException($"Script {itemLoadResults.RaftItemId.ToAppRelativeId()} does not exist."));
        }

        return GetScriptInfo(itemLoadResults.Item);
    }
    public static ScriptInfo GetScriptInfo(RaftItem2 item)
    {
        ArgumentNullException.ThrowIfNull(item);
        
        if (item.ItemType != RaftItemType.Script)
        {
            return new ScriptInfo(new ArgumentException($"Script {item.ItemName} is a {item.ItemType}, not a Script."));
        }
        // A null name gives -1 and is reported as having no extension. Otherwise the extension
        // keeps its dot, so "build.release.ps1" gives ".ps1".
        var dotIndex = item.ItemName?.LastIndexOf('.') ?? -1;
        if ( dotIndex == -1)
        {
            return new ScriptInfo(new ArgumentException($"Script {item.ItemName} does not have a file extension."));
        }

        var lang = GetLanguageInfo(item.ItemName!.Substring(dotIndex));
        if(lang is null)
        {
            // Lists every registered extension in the message so the user sees which choices are
            // accepted.
            var exts = string.Join(", ", ExtensionsManager.GetScriptLanguages().Select(p => p.FileExtension));
            return new ScriptInfo(new ArgumentException($"Script {item.ItemName} has an unknown extension (expected one of: {exts})."));
        }

        return lang.GetScriptInfo(item);
    }
    public static ScriptLanguageInfo? GetLanguageInfo(RaftItemId scriptId)
    {
        ArgumentNullException.ThrowIfNull(scriptId);

        var dotIndex = scriptId.ItemName?.LastIndexOf('.') ?? -1;
        if (dotIndex == -1)
        {
            return null;
        }
        return GetLanguageInfo(scriptId.ItemName!.Substring(dotIndex));
    }
    public static ScriptLanguageInfo? GetLanguageInfo(string fileExtension)
    {
        if (fileExtension is null)
        {
            return null;
        }
        foreach (var lang in ExtensionsManager.GetScriptLanguages())
        {
            // Uses ordinal, case-sensitive string equality, so ".PS1" does not match ".ps1". The
            // first registered language with that extension wins.
            if (lang.FileExtension == fileExtension)
            {
                return lang;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns null when the operation type has no preferred script alias.
    /// </summary>
    public static string? GetCallOperationAlias(this ScriptLanguageInfo language)
        => ScriptAliasAttribute.GetPreferredScriptAlias(language.CallOperationType)?.Alias;
    public static string? GetVerifyOperationAlias(this ScriptLanguageInfo language)
        => ScriptAliasAttribute.GetPreferredScriptAlias(language.VerifyOperationType)?.Alias;
    public static string? GetEnsureOperationAlias(this ScriptLanguageInfo language)
        => ScriptAliasAttribute.GetPreferredScriptAlias(language.EnsureOperationType)?.Alias;
}
