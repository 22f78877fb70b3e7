using System.Diagnostics.CodeAnalysis;

namespace LilGit;

/// <summary>
/// Options for fetching data from a remote repository.
/// </summary>
internal interface IFetchOrCloneOptions
{
    GitRemoteConnectionInfo ConnectionInfo { get; }

    IndexProgress ReportIndexProgress { get; }

    Action<string> ReportServerMessage { get; }

    /// <summary>
    /// Limit on loose items during fetch.
    /// </summary>
    int MaxLooseItemCount { get; }
}
