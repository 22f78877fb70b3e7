/*
 * File entry extended with its size and last-modified date.
 */
using System.Diagnostics.CodeAnalysis;
using Privobex.Agents;

namespace Privobex.BuildMaster.Files;

public interface IExtendedFileEntry
{
    long Size { get; }
    DateTime LastModifiedDate { get; }
}
