/*
 * Builds the administration home page, a heading followed by six titled blocks of links to the
 * configuration pages, and records the page as the user's last visited URL. Each link starts as a
 * plain descriptor (ImageTextAdminLink or a subclass) listed in an AdminLinkBlock. When the block
 * builds its child controls, each descriptor makes its own control: a ModalHyperLink, a
 * SecuredLink or a RecipePickerButton. The block keeps a map from descriptor to control so that
 * its custom Render can write the controls inside its own markup in list order. RoutedUrlAdminLink
 * fills the URL and tasks from the target page type instead of from hand-set values.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Extensibility.Recipes;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Administration.Applications;
using Privobex.BuildMaster.Web.WebApplication.Administration.Environments;
using Privobex.BuildMaster.Web.WebApplication.Administration.Events;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.BuiltInUsers;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Service;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables;
using Privobex.BuildMaster.Web.WebApplication.Pages.Users.Notifiers;
using Privobex.BuildMaster.Web.WebApplication.Users;
using Privobex.Icons;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Administration
{
    /// <summary>
    /// The canonical route is /administration, and both older paths answer with a temporary
    /// redirect to it.
    /// </summary>
    [CanonicalUrl("/administration")]
    [AlternateUrl("/Administration/", RedirectType = RedirectType.TemporaryRedirect)]
    [AlternateUrl("/Administration/Default.aspx", RedirectType = RedirectType.TemporaryRedirect)]
    [Tag("configuration")]
    internal sealed class Default : LegacyPageBase
    {
        /// <summary>
        /// Gives other pages the route of this page, so links to it don't hard-code the path.
        /// </summary>
        public static string BuildUrl()
        {
            return BuildBaseUrl<Default>();
        }
        protected override ResourceVersion TargetClientScriptVersion => PrivobexLibCR.Versions.jq161;

        /// <summary>
        /// The page declares every administrative task from WUtil.Security as the work it performs.
        /// </summary>
        protected override SecuredTask[] TasksPerformed => WUtil.Security.AllAdminTasks;
        /// <summary>
        /// Turns off the license check for this page.
        /// </summary>
        public override bool PerformLicenseCheck => false;

        public Default()
        {
            // CreateChildControls reuses this title as the page heading.
            Title = "Administration & Configuration";
            MasterPageFile = "~/Resources/MasterPages/Blank.master";
        }
        public override void ProcessRequest(System.Web.HttpContext context)
        {
            // The base processes the whole request first, so the last-visited URL is stored only
            // after the page has been handled.
            base.ProcessRequest(context);

            // save the user's last visited URL under this page
            UserConfig.LastVisitedUrl = WUtil.RoutedUrl<Default>();
        }

        /// <summary>
        /// Order of the arguments is render order: the heading, then an opening div literal, six
        /// link blocks, and the closing div literal, which must stay last so that every block sits
        /// inside the AdminLinks box.
        /// </summary>
        protected override void CreateChildControls()
        {
            this.MainContent.Add(
                new PageHeading
                {
                    Title = this.Title,
                    Description = "Manage the settings and configuration of this installation of BuildMaster."
                },

                new LiteralControl("<div id=\"AdminLinks\" class=\"white-box\">"),

                new AdminLinkBlock
                {
                    Icon = PrivobexLibIcons.Virtuallnk.Group_Diversity_1,
                    Title = "Users & Security",
                    Links = {
                    new ImageTextAdminLink
                    {
                        // The security links set AdminSecurity by hand, and the SecuredLink each
                        // one becomes receives that task list.
                        Text = "Built-in Users & Groups",
                        Icon = PrivobexLibIcons.F3Silk.Book_open,
                        Url = BuiltInUsersPage.BuildUrl(),
                        Tasks = new[]{ SecuredTask.AdminSecurity }
                    },
                    new ImageTextAdminLink
                    {
                        Text = "Assign Security Privileges",
                        Icon = PrivobexLibIcons.F3Silk.Lock,
                        Url = PrivilegesPage.BuildUrl(),
                        Tasks = new[]{ SecuredTask.AdminSecurity }
                    },
                    new ImageTextAdminLink
                    {
                        Text = "Customize Security Roles",
                        Icon = PrivobexLibIcons.F3Silk.Vcard,
                        Url = RolesPage.BuildUrl(),
                        Tasks = new[]{ SecuredTask.AdminSecurity }
                    },
                    new ImageTextAdminLink
                    {
                        Text = "Configure AD/LDAP Integration",
                        Icon = PrivobexLibIcons.F3Silk.Door_in,
                        Url = Pages.Administration.Security.ChangeDirectoryProviderPage.BuildUrl(),
                        Tasks = new[]{ SecuredTask.AdminSecurity }
                    }
                }
                },

                new AdminLinkBlock
                {
                    Icon = PrivobexLibIcons.Virtuallnk.Window_Cascade,
                    Title = "Applications",
                    Links =
                {
                    new RoutedUrlAdminLink<ApplicationToPurge>
                    {
                        // Routed links set no Url or Tasks because the RoutedUrlAdminLink
                        // constructor takes both from the target page; the two Providers.Overview
                        // links below differ only in the argument passed through,
                        // providerTypeCode=S or providerTypeCode=I.
                        Text = "Permanently Delete an Application",
                        Icon = PrivobexLibIcons.F3Silk.Delete
                    },
                    new RoutedUrlAdminLink<Groups>
                    {
                        Text = "Maintain Application Groups",
                        Icon = PrivobexLibIcons.F3Silk.Application_cascade
                    },
                    new RoutedUrlAdminLink<Providers.Overview>("providerTypeCode=S")
                    {
                        Text = "Configure Source Control Integration",
                        Icon = PrivobexLibIcons.F3Silk.Brick
                    },
                    new RoutedUrlAdminLink<Providers.Overview>("providerTypeCode=I")
                    {
                        Text = "Configure Issue/Bug Tracking Integration",
                        Icon = PrivobexLibIcons.F3Silk.Bug
                    },
                    new RecipePopUpAdminLink(RecipeScopes.System)
                    {
                        Text = "Explore Example Apps and Configurations",
                        Icon = PrivobexLibIcons.F3Silk.Application_home
                    }
                }
                },

                new AdminLinkBlock
                {
                    Icon = PrivobexLibIcons.Virtuallnk.PC_Connect,
                    Title = "Environmental Settings",
                    Links =
                {
                    new RoutedUrlAdminLink<Environments.Overview>
                    {
                        // SMTP and Proxy are modal links; neither sets a size, so both open at the
                        // 800 by 600 fallback in CreateLinkControl.
                        Text = "Define Application Environments/Targets",
                        Icon = PrivobexLibIcons.F3Silk.World_go
                    },
                    new RoutedUrlAdminLink<ServerOverview>
                    {
                        Text = "Set-up Agents / External Servers",
                        Icon = PrivobexLibIcons.F3Silk.Server_connect
                    },
                    new ImageTextAdminLink
                    {
                        Text = "SMTP / Outgoing Mail Settings",
                        Icon = PrivobexLibIcons.F3Silk.Email_link,
                        Url = SmtpConfigurationModalPage.BuildUrl(),
                        IsModal = true
                    },
                    new ImageTextAdminLink
                    {
                        Text = "Proxy Server Settings",
                        Url = ProxyConfigurationModalPage.BuildUrl(),
                        Tasks = new SecuredTask[] { SecuredTask.ApplicationSettings_Edit, SecuredTask.AdminConfiguration },
                        Icon = PrivobexLibIcons.F3Silk.Connect,
                        IsModal = true
                    }
                }
                },

                new AdminLinkBlock
                {
                    Icon = PrivobexLibIcons.Virtuallnk.Connection,
                    Title= "Extensibility",
                    Links =
                {
                    new ImageTextAdminLink
                    {
                        // The system-level recipe link below sets no Icon, so it keeps the wand
                        // that the RecipePopUpAdminLink constructor assigns.
                        Text = "Add/Configure BuildMaster Extensions",
                        Url = OverviewPage.BuildUrl(),
                        Icon = PrivobexLibIcons.F3Silk.Plugin
                    },
                    new RoutedUrlAdminLink<ApiKey>
                    {
                        Text = "BuildMaster API Key Configuration",
                        Icon = PrivobexLibIcons.F3Silk.Script_code
                    },
                    new RoutedUrlAdminLink<Triggers>
                    {
                        Text = "Set-up Triggers to Respond to Events",
                        Icon = PrivobexLibIcons.F3Silk.Eye
                    },
                    new RecipePopUpAdminLink(RecipeScopes.Server)
                    {
                        Text = "Execute a System Level Recipe"
                    },
                    new ImageTextAdminLink
                    {
                        Text = "Manage Variables",
                        Url = SystemVariablesOverviewPage.BuildUrl(),
                        Icon = PrivobexLibIcons.F3Silk.Text_superscript
                    }
                }
                },

                new AdminLinkBlock
                {
                    Icon= PrivobexLibIcons.Virtuallnk.Webcam,
                    Title= "Diagnostics",
                    Links =
                {
                    new RoutedUrlAdminLink<Events.Overview>
                    {
                        // The service-control modal overrides only the height (400), so its width
                        // still falls back to 800.
                        Text = "BuildMaster Audit/Event Log",
                        Icon = PrivobexLibIcons.F3Silk.Report_magnify
                    },
                    new ImageTextAdminLink
                    {
                        Text = "Control the BuildMaster Service/Website",
                        Icon = PrivobexLibIcons.F3Silk.Cog,
                        Url = ControlServiceModalPage.BuildUrl(),
                        Tasks = new[] { SecuredTask.AdminConfiguration },
                        IsModal = true,
                        ModalHeight = 400
                    },
                    new ImageTextAdminLink
                    {
                        Text = "View Errors that have Occurred",
                        Icon = PrivobexLibIcons.F3Silk.Exclamation,
                        Url = ErrorLog.BuildUrl(),
                        Tasks = new[] { SecuredTask.ViewTempFiles }
                    }
                }
                },

                new AdminLinkBlock
                {
                    Icon = PrivobexLibIcons.Virtuallnk.Toolbox_1,
                    Title = "Advanced Configuration",
                    Links =
                {
                    new RoutedUrlAdminLink<Licensing.Overview>
                    {
                        // Licensing is a routed link, so its tasks come from the licensing page
                        // itself.
                        Text = "Licensing & Activation",
                        Icon = PrivobexLibIcons.F3Silk.Key
                    },
                    new ImageTextAdminLink
                    {
                        Text = "Edit/Delete Users' Notifiers",
                        Url = NotifiersPage.BuildUrl(),
                        Tasks = new[]{ SecuredTask.AdminNotifiers },
                        Icon = PrivobexLibIcons.F3Silk.Clock_edit
                    },
                    new ImageTextAdminLink
                    {
                        Url = AdvancedConfigurationPage.BuildUrl(),
                        Tasks = new[] { SecuredTask.ApplicationSettings_Edit },
                        Text = "Advanced/Internal Settings",
                        Icon = PrivobexLibIcons.F3Silk.Error
                    }
                }
                },

                new LiteralControl("</div>")
            );
        }

        /// <summary>
        /// A titled box of links: it turns its descriptors into child controls and writes its own
        /// wrapper markup around them in place of the default rendering.
        /// </summary>
        private sealed class AdminLinkBlock : Control
        {
            public AdminLinkBlock()
            {
                // Both collections are created here because the page fills Links with a collection
                // initializer (Links = { ... }), which calls Add on the existing list; a null list
                // would throw NullReferenceException.
                this.Links = new List<ImageTextAdminLink>();
                this.LinkControls = new Dictionary<ImageTextAdminLink, Control>();
            }

            /// <summary>
            /// Drawn at 128x128 as the block's background image.
            /// </summary>
            public Icon Icon { get; set; }
            public string Title { get; set; }
            public List<ImageTextAdminLink> Links { get; set; }
            /// <summary>
            /// Maps each descriptor to the control it produced, so Render can find the control for
            /// each entry of Links.
            /// </summary>
            private Dictionary<ImageTextAdminLink, Control> LinkControls { get; set; }

            protected override void CreateChildControls()
            {
                // Adding each control to Controls puts it in the page's control tree; adding the
                // same descriptor instance twice would make Dictionary.Add throw
                // ArgumentException.
                foreach (var l in this.Links)
                {
                    var linkControl = l.CreateLinkControl();
                    this.Controls.Add(linkControl);
                    this.LinkControls.Add(l, linkControl);
                }
            }

            /// <summary>
            /// Relies on CreateChildControls having filled LinkControls; a descriptor in Links
            /// without a control would throw KeyNotFoundException at the lookup below.
            /// </summary>
            protected override void Render(HtmlTextWriter writer)
            {
                writer.Write("<div class=\"admin-link-block\" style=\"background-image:url('{0}')\">", IconImage.GetIconImageUrl(this.Icon, IconDimensions.d128x128));
                // The title is HTML-encoded, so a title like "Users & Security" comes out as
                // "Users &amp; Security".
                writer.Write("<h2>{0}</h2>", HttpUtility.HtmlEncode(this.Title));

                foreach (var l in this.Links)
                {
                    this.LinkControls[l].RenderControl(writer);
                }

                writer.Write("</div>");
            }
        }

        /// <summary>
        /// A plain data object, not a control; the page sets its properties in object initializers
        /// and the block calls CreateLinkControl later.
        /// </summary>
        private class ImageTextAdminLink
        {
            /// <summary>
            /// Set by hand, or for RoutedUrlAdminLink taken from the target page's
            /// GetTasksPerformed.
            /// </summary>
            public SecuredTask[] Tasks { get; set; }
            public string Url { get; set; }
            public string Text { get; set; }
            public string Description { get; set; }
            public Icon Icon { get; set; }

            public bool IsModal { get; set; }
            /// <summary>
            /// Read only when IsModal is true; a null falls back to 800 wide or 600 high.
            /// </summary>
            public int? ModalWidth { get; set; }
            public int? ModalHeight { get; set; }

            /// <summary>
            /// Chooses the control type from IsModal. Both kinds put the 16x16 icon after the text,
            /// and a null Icon gives no image URL instead of calling GetIconImageUrl.
            /// </summary>
            public virtual Control CreateLinkControl()
            {
                if (this.IsModal)
                {
                    return new ModalHyperLink
                    {
                        ImageLocation = ImageTextHyperLink.ImageLocations.Last,
                        ImageUrl = this.Icon == null ? null : IconImage.GetIconImageUrl(this.Icon, IconDimensions.d16x16),
                        AlternateText = this.Description,
                        ToolTip = this.Description,

                        NavigateUrl = this.Url,
                        Text = this.Text,
                        ModalWidth = this.ModalWidth ?? 800,
                        ModalHeight = this.ModalHeight ?? 600,
                    };
                }
                else
                {
                    return new SecuredLink
                    {
                        ImageLocation = ImageTextHyperLink.ImageLocations.Last,
                        ImageUrl = this.Icon == null ? null : IconImage.GetIconImageUrl(this.Icon, IconDimensions.d16x16),
                        AlternateText = this.Description,
                        ToolTip = this.Description,

                        NavigateUrl = this.Url,
                        Text = this.Text,
                        Tasks = this.Tasks
                    };
                }
            }
        }

        /// <summary>
        /// Turns the link into a recipe picker button limited to one RecipeScopes value, in place
        /// of a hyperlink.
        /// </summary>
        private sealed class RecipePopUpAdminLink : ImageTextAdminLink
        {
            private readonly RecipeScopes scope;
            public RecipePopUpAdminLink(RecipeScopes scope)
            {
                this.scope = scope;
                // An object initializer runs after this constructor, so "Explore Example Apps and
                // Configurations" ends up with Application_home, while the system-level recipe
                // link, which sets no Icon, keeps the wand.
                this.Icon = PrivobexLibIcons.F3Silk.Wand;
            }

            /// <summary>
            /// Url, Tasks and IsModal play no part here; the button is built from the scope, Text,
            /// Description and Icon.
            /// </summary>
            public override Control CreateLinkControl()
            {
                return new RecipePickerButton(scope)
                {
                    DisplayType = RecipePickerButton.DisplayTypes.Image,
                    RecipePropertyInfo = new RecipePropertyInfo(),
                    ToolTip = this.Description,
                    ImageLocation = ImageTextHyperLink.ImageLocations.Last,
                    Text = this.Text,
                    ImageUrl = IconImage.GetIconImageUrl(this.Icon, IconDimensions.d16x16)
                };
            }
        }

        /// <summary>
        /// The new() constraint lets the constructor create the target page in order to read its
        /// tasks.
        /// </summary>
        private sealed class RoutedUrlAdminLink<TPage> : ImageTextAdminLink
            where TPage : LegacyPageBase, new()
        {
            public RoutedUrlAdminLink(params string[] args)
            {
                // A page instance is built only to query it, so the target page's constructor runs
                // each time this link is created.
                var page = new TPage();

                this.Tasks = page.GetTasksPerformed();
                // The args become part of the route, so ("providerTypeCode=S") gives the
                // source-control view of Providers.Overview.
                this.Url = WUtil.RoutedUrl<TPage>(args);
            }
        }
    }
}
