/*
 * Builds the page banner: a heading with a breadcrumb, optional extra banner sections and, on
 * application pages, an application navigation bar. The constructors chain down to the last one.
 * It fills the breadcrumb from the application cache, or in the global scope optionally adds an
 * Administration link instead. The public Add appends further crumbs after those, and implementing
 * IEnumerable alongside Add lets callers use collection-initializer syntax.
 */
using System.Collections;
using System.Web.UI;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Layout
{
    internal sealed class BuildMasterBanner : SimpleVirtualCompositeControl, IEnumerable
    {
        private readonly Breadcrumb ctlBreadcrumb;

        public BuildMasterBanner(string bannerTitle, params BannerSection[] bannerSections)
            : this(default(BuildMaster.ApplicationId), bannerTitle, bannerSections)
        {
        }
        public BuildMasterBanner(BuildMaster.ApplicationId applicationId, string bannerTitle, params BannerSection[] bannerSections)
            : this(applicationId, false, bannerTitle, bannerSections)
        {
        }
        public BuildMasterBanner(BuildMaster.ApplicationId applicationId, bool showAdminForGlobal, string bannerTitle, params BannerSection[] bannerSections)
        {
            this.ctlBreadcrumb = new Breadcrumb();

            // create banner
            var banner = new Banner(new BannerSection(this.ctlBreadcrumb, new H1(bannerTitle)));
            // Null sections are skipped; any that are given are added after the title section, in
            // order.
            if (bannerSections != null)
                banner.Controls.Add(bannerSections);

            this.Controls.Add(banner);

            if (applicationId.IsGlobal)
            {
                if (showAdminForGlobal)
                    this.ctlBreadcrumb.Add("Administration", Pages.Administration.AdministrationOverviewPage.BuildUrl());
            }
            else
            {
                banner.WrapperCssClasses.Add("application-navigation-banner");
                Applications_Extended application = ApplicationCache.GetApplication(applicationId.Id);
                // The breadcrumb order is the group (only when the application has one), then the
                // application, then anything passed to Add.
                if (application.ApplicationGroup_Id != null)
                    this.ctlBreadcrumb.Add(application.ApplicationGroup_Name, Pages.AllApplicationsPage.BuildUrl(application.ApplicationGroup_Id));

                this.ctlBreadcrumb.Add(application.Application_Name, Pages.Applications.ApplicationOverviewPage.BuildUrl(application.Application_Id));

                // Added after the banner, so the dropdown bar follows it in the output.
                this.Controls.Add( new CoreLayout.ApplicationDropdownNavigationBar { ApplicationId = applicationId.Id } );
            }
        }

        public void Add(string name, string href)
        {
            this.ctlBreadcrumb.Add(name, href);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return null;
        }
    }
}
