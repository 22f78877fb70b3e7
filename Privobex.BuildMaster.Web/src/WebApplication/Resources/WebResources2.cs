/*
 * Builds BuildMaster's own script and stylesheet bundles on top of the shared resources. A page
 * includes either buildmaster_modal or buildmaster_primary, and each pulls in Common.css,
 * Icons.css and jquery through buildmaster_common.
 */
using System;
using Privobex.Web.ClientResources;
using Privobex.Web.UI;
using Privobex.Web.DP;

namespace Privobex.BuildMaster.Web.WebApplication.Resources
{
    internal static class WebResources2
    {
        public static readonly string ClientResourceVersion = typeof(WebResources2).Assembly.GetName().Version.ToString();

        public static IClientResource sidebar = new JavascriptResource("/Resources/jQuery/inedobm/inedobm_sidebar.js", PrivobexLibCR2.jquery);
        /// <summary>
        /// Declared before appnav2, and buildmaster_common before the two bundles, because static
        /// initializers run in textual order. An initializer that reads a field declared later
        /// would get null.
        /// </summary>
        private static IClientResource inedobm_url = new JavascriptResource("/Resources/jQuery/inedobm/inedobm_url.js", PrivobexLibCR2.jquery);
        private static IClientResource appnav2 = new JavascriptResource("/Resources/jQuery/inedobm/inedobm_appnav2.js", PrivobexLibCR2.select2, inedobm_url);
        private static readonly IClientResource buildmaster_common = new StylesheetResource("/Resources/StyleSheets/Common.css", new StylesheetResource("/Resources/StyleSheets/Icons.css"), PrivobexLibCR2.jquery);

        public static readonly IClientResource buildmaster_modal = new StylesheetResource("/Resources/StyleSheets/Modal.css", buildmaster_common, new JavascriptResource("/Resources/jQuery/inedobm/inedobm_initmodal.js", PrivobexLibCR2.jquery));
        /// <summary>
        /// The main layout script is given an empty dependency array.
        /// </summary>
        public static readonly IClientResource buildmaster_primary = new StylesheetResource("/Resources/StyleSheets/Layout.css", buildmaster_common, new JavascriptResource("/Resources/jQuery/Primary.Master.js?", new IClientResource[] { }), appnav2);
    }
}
