namespace Privobex.BuildMaster.Setup
{
    /// <summary>
    /// How the agent is hosted. The names are those of the installer's Agents subfolders.
    /// </summary>
    public enum AgentType
    {
        TCP,
        IIS
    }
}
