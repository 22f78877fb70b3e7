/*
 * Read execution-directive options from a statement's Flags, throwing ArgumentNullException on a
 * null statement.
 */
using System;
using System.Collections.Generic;
using Privobex.ExecutionEngine;

namespace Privobex.BuildMaster;

public static class StatementExtensions
{
    /// <summary>
    /// True when the isolation key is present, whatever its value.
    /// </summary>
    public static bool Isolation(this ExecutionDirectiveStatement statement)
    {
        return (statement ?? throw new ArgumentNullException(nameof(statement))).Flags.ContainsKey("isolation");
    }
    /// <summary>
    /// Null when no credentials key exists.
    /// </summary>
    public static string? Credentials(this ExecutionDirectiveStatement statement)
    {
        return (statement ?? throw new ArgumentNullException(nameof(statement))).Flags.GetValueOrDefault("credentials");
    }
}
