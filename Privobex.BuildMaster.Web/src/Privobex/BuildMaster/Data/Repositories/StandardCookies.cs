namespace Privobex.BuildMaster.Data.Repositories
{
    /// <summary>
    /// Names of the cookies the web application sets.
    /// </summary>
    internal static class StandardCookies
    {
        public const string CurrentApplicationId = "inedobm_appid";
    }
}
