namespace Privobex.BuildMaster.Extensibility.Agents.Soap
{
    /// <summary>
    /// What the hosting web service offers to the commands it runs.
    /// </summary>
    public interface ISoapAgentWebServiceHost
    {
        void Restart();
        string GetPlatform();
        string GetBinPath();
        string GetBaseWorkingDirectory();
        bool IsLocked();
        void Lock();
        void Unlock();
        void CommitCoreUpdate();
    }
}
