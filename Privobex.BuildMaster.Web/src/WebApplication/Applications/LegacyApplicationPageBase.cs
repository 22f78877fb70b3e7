using System.Web;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Applications
{
    /// <summary>
    /// Sets the application master page and exposes it through a read-only member.
    /// </summary>
    public abstract class LegacyApplicationPageBase : LegacyPageBase
    {
        protected LegacyApplicationPageBase()
        {
            base.MasterPageFile = "~/Resources/MasterPages/Application.master";
        }

        /// <summary>
        /// Hides the base setter, so code typed against this class can read the master page but not
        /// change it.
        /// </summary>
        public string MasterPageFile
        {
            get { return base.MasterPageFile; }
        }

        /// <summary>
        /// The application navigation link the page stands for; a page that names none stands for
        /// the application's overview.
        /// </summary>
        public virtual WebApplication.Controls.ApplicationNavigationLinkRefs ApplicationNavigationLink
        {
            get { return WebApplication.Controls.ApplicationNavigationLinkRefs.Overview; }
        }
    }
}
