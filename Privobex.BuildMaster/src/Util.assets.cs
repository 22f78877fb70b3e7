using System.Web;

namespace Privobex.BuildMaster
{
    public static partial class Util
    {
        public static partial class Files
        {
            /// <summary>The current request's context, as the compare page's select lists read it when they post.</summary>
            public static class HttpContextThatWorksOnLinux
            {
                public static HttpContext Current => HttpContext.Current;
            }
        }
    }
}
