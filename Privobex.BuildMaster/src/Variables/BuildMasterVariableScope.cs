/*
 * Bit-flag scopes for variables: each value is a separate bit, so they combine, for example
 * Release | Build = 0x600.
 */
using Privobex.Documentation;

namespace Privobex.BuildMaster.Variables;

[Flags]
public enum BuildMasterVariableScope
{
    /// <summary>
    /// Legacy is zero, which is the value when no bits are set.
    /// </summary>
    Legacy = 0,
    Global = 0x01,
    Environment = 0x02,
    ServerRole = 0x04,
    Server = 0x08,
    Pipeline = 0x10,
    PipelineStage = 0x20,
    ApplicationGroup = 0x40,
    Application = 0x80,
    Release = 0x200,
    Build = 0x400,
    Deployment = 0x800
}
