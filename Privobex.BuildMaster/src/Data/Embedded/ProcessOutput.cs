/*
 * Pairs the lines a process wrote with the exit code it returned.
 */
namespace Privobex.BuildMaster.Data.Embedded;

public sealed record ProcessOutput( System.Collections.Immutable.ImmutableArray<ProcessOuputLine> Lines, int ExitCode );
