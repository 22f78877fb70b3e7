/*
 * Bit flags; Input, Environment and Arguments are 5, 6 and 7, which equal Release|Deploy,
 * Build|Deploy and all three bits.
 */
namespace Privobex.BuildMaster.Applications;

using System;

[Flags]
public enum TemplateVariableUsage
{
    None = 0,
    Release = 1 << 0,
    Build = 1 << 1,
    Deploy = 1 << 2,
    Input = 5,
    Environment = 6,
    Arguments = 7
}
