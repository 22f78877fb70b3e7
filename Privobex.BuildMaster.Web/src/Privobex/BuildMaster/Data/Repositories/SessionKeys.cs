namespace Privobex.BuildMaster.Data.Repositories
{
    /// <summary>
    /// Names of the values the web application keeps in a user's session.
    /// </summary>
    internal static class SessionKeys
    {
        public const string ApplicationId = "BuildMaster.ApplicationId";
    }
}
