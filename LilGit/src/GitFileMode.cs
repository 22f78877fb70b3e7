/*
 * Git tree entry modes as binary bit patterns: type bits, then three octal permission groups.
 */
namespace LilGit;

public enum GitFileMode : uint
{
    Unknown = 0,
    Directory = 0b0_0100_000_000_000_000,
    File = 0b0_1000_000_110_100_100,
    GroupWritableFile = 0b0_1000_000_110_110_100,
    ExecutableFile = 0b0_1000_000_111_101_101,
    SymbolicLink = 0b0_1010_000_000_000_000,
    GitLink = 0b01110_000_000_000_000
}
