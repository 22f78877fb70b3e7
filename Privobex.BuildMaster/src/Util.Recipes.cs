namespace Privobex.BuildMaster
{
    public static partial class Util
    {
        /// <summary>
        /// Helpers for recipes; recipes import it with <c>using static</c>.
        /// </summary>
        public static class Recipes
        {
        }
    }
}
