namespace Privobex.BuildMaster.Data.Embedded;

/// <summary>
/// One line a process wrote, and whether it came from its error output.
/// </summary>
public sealed record ProcessOuputLine(string Text, bool IsError);
