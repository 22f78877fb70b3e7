/*
 * Carries clone settings: remote connection, target path, optional callbacks and a loose-item
 * limit.
 */
namespace LilGit;

public sealed record GitCloneOptions(
    GitRemoteConnectionInfo ConnectionInfo,
    string Path,
    IndexProgress ReportIndexProgress = null,
    Action<string> ReportServerMessage = null,
    int MaxLooseItemCount = 20
    ) : IFetchOrCloneOptions;
