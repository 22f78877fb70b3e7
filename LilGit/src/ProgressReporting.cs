namespace LilGit;

/// <summary>
/// Reports indexing progress during fetch.
/// </summary>
/// <param name="current">Number of objects indexed so far.</param>
/// <param name="total">Total number of objects to index.</param>
/// <param name="bytesReceived">Number of bytes received from the server.</param>
public delegate void IndexProgress(int current, int total, long bytesReceived);

/// <summary>
/// Reports verification of one packfile, named by the first argument, as current of total.
/// </summary>
public delegate void PackfileVerificationProgress(string packfile, int current, int total);
