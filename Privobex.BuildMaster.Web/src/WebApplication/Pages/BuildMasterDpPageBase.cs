/*
 * Gives BuildMaster pages built on the DP page framework their layout. The two-type base maps each
 * page class to a resource path, streams the matching HTML file as the main content, and picks the
 * modal or standard template and client resources depending on IsModal. It also fills the template
 * with a navigation bar, version numbers, the year and the current user's name. Templates and
 * version strings are read from the assembly in static fields. The one-type base only passes the
 * same type as input and output to DpPageBase.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.BuildMaster.Web.Security;
using static Privobex.PrivobexLib.Util;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.DP;
using Privobex.Web.PageFree;
using System.Web.UI;

namespace Privobex.BuildMaster.Web.WebApplication.Pages
{
    internal abstract class BuildMasterDpPageBase<TViewModel> : DpPageBase<TViewModel, TViewModel>
        where TViewModel : class, new()
    {
        protected BuildMasterDpPageBase()
        {
        }
    }

    internal abstract class BuildMasterDpPageBase<TDataIn, TDataOut> : DpPageBase<TDataIn, TDataOut>
        where TDataIn : class, new()
        where TDataOut : class, new()
    {
        /// <summary>
        /// Static fields of a generic class exist once per closed type, so each combination of type
        /// arguments loads its own copy of the two templates.
        /// </summary>
        private static readonly FauxMasterPage StandardPageTemplate = FauxMasterPage.LoadResource(typeof(CommonBuildMasterPageBase).Assembly, "StandardPage.html");
        private static readonly FauxMasterPage ModalPageTemplate = FauxMasterPage.LoadResource(typeof(CommonBuildMasterPageBase).Assembly, "ModalPage.html");
        private static readonly string BmReleaseNumber = typeof(CommonBuildMasterPageBase).Assembly.GetName().Version.ToString(3);
        private static readonly string BmBuildNumber = typeof(CommonBuildMasterPageBase).Assembly.GetName().Version.Revision.ToString();

        protected BuildMasterDpPageBase()
        {
        }

        /// <summary>
        /// Maps the page type name to a lowercase path under the web app. For example,
        /// "Privobex.BuildMaster.Web.WebApplication.Pages.Foo.Bar" becomes "/pages/foo/bar.cs".
        /// </summary>
        protected override string GetBaseResourcePath()
        {
            var name = this.GetType().FullName;
            // A page outside this namespace has no resource path and fails here, before any HTML
            // file is looked up.
            if (!name.StartsWith("Privobex.BuildMaster.Web.WebApplication.Pages"))
                throw new NotImplementedException("Must be in namespace Privobex.BuildMaster.Web.WebApplication");

            // Only the shorter prefix is cut off, so the "Pages" segment stays in the result.
            return (name.Substring("Privobex.BuildMaster.Web.WebApplication".Length).Replace('.', '/') + ".cs").ToLower();
        }

        protected override ISimpleControl CreateMainContentControl()
        {
            // The stream is opened only when the control renders. For a page at
            // "/pages/foo/bar.cs" the file read is "/pages/foo/bar.cs.html", given both as a
            // physical path through MapPath and in its unmapped form.
            return new HtmlStreamWriter(() => BuildMasterHttpModule.BmResourcesHandler.GetResourceStream(this.Context.Server.MapPath(this.GetBaseResourcePath() + ".html"), this.GetBaseResourcePath() + ".html"));
        }

        protected override void Initialize()
        {
            // Base initialization runs first, then exactly one of the two layout resource bundles
            // is added.
            base.Initialize();

            if (this.IsModal())
            {
                this.IncludeClientResource(WebResources2.buildmaster_modal);
            }
            else
            {
                this.IncludeClientResource(WebResources2.buildmaster_primary);
            }
        }

        /// <summary>
        /// The script is added on the client after the page loads, with a URL of the form
        /// integration URL, then /live-help2/, the license key, ?tags= with comma-joined tags, and
        /// &amp;ver= with release and build.
        /// </summary>
        protected virtual void InitializeLiveHelpSidebar()
        {
            this.IncludeClientResource(WebResources2.sidebar);

            new RenderJQueryDocReadyDelegator(w =>
            {
                // The tag names are split across string concatenations so the emitted text never
                // holds a literal script tag, which would otherwise end the surrounding inline
                // script early.
                w.Write("$('body').append('<scri'+'pt type=\"text/javascript\" src=\"");
                w.Write(CoreExConfig.IntegrationUrl.TrimEnd('/'));
                w.Write("/live-help2/");
                w.Write(LicensingInformation.Instance.CanonicalKey);
                w.Write("?tags=");
                w.Write(string.Join(",", this.GetTags()));
                w.Write("&ver=");
                w.Write(BmReleaseNumber);
                w.Write('.');
                w.Write(BmBuildNumber);
                w.Write("\"></scr'+'ipt>');");
            });
        }

        /// <summary>
        /// Returns the page's Tag attribute values followed by "buildmaster", with duplicates
        /// dropped. A page marked [Tag("approvals")] yields "approvals", "buildmaster".
        /// </summary>
        public virtual IEnumerable<string> GetTags()
        {
            return Enumerable
                .Concat(
                    this.GetType().GetCustomAttributes<TagAttribute>().Select(a => a.Tag),
                    new[] { "buildmaster" }
                )
                .Distinct();
        }

        protected override void RenderAdditionalHeadContent(HtmlTextWriter writer)
        {
            if (this.IsModal())
            {
                new RenderJQueryDocReadyDelegator(
                    w =>
                    {
                        // Without a ModalPageAttribute all four size values are null. Zero sizes
                        // and an empty help URL also become null through NullIf before being
                        // written as JSON.
                        var attr = this.GetType().GetCustomAttribute<ModalPageAttribute>();
                        w.Write("inedobm_initmodal(");
                        JavaScript.WriteJson(
                            w,
                            new
                            {
                                helpUrl = this.GetHelpUrl().NullIf(string.Empty),
                                minWidth = attr != null ? attr.MinimumWidth.NullIf(0) : null,
                                minHeight = attr != null ? attr.MinimumHeight.NullIf(0) : null,
                                width = attr != null ? attr.Width.NullIf(0) : null,
                                height = attr != null ? attr.Height.NullIf(0) : null
                            }
                        );
                        w.Write(");");
                    }
                ).RenderControl(writer);
            }
        }
        protected sealed override FauxMasterPage GetFauxMasterPage()
        {
            if (this.IsModal())
                return ModalPageTemplate;

            return StandardPageTemplate;
        }
        protected sealed override object GetAdditionalFauxMasterPageReplacements()
        {
            var appNavBar = new ApplicationNavigationBar();
            var appPage = this as IApplicationPage;
            // The navigation bar is shown only for pages that implement IApplicationPage with a
            // positive ApplicationId. For every other page it is hidden.
            if (appPage != null && appPage.ApplicationId > 0)
            {
                appNavBar.ApplicationId = appPage.ApplicationId;
                appNavBar.SelectedCategory = appPage.ApplicationNavigationCategory;
            }
            else
            {
                appNavBar.Visible = false;
            }

            return new
            {
                HeaderNavigationLinks = new HeaderNavigationLinks(),
                HeaderApplicationTab = new HeaderApplicationTab(null),
                ApplicationNavigationBar = appNavBar,
                BmReleaseNumber,
                BmBuildNumber,
                CurrentYear = DateTime.Now.Year,
                CurrentUser = WebUserContext.IsAvailable ? HttpUtility.HtmlEncode(WebUserContext.UserInfo.DisplayName) : string.Empty
            };
        }

        /// <summary>
        /// Copies a stream to the writer in 32768-character chunks, decoding with the writer's
        /// encoding. The StreamReader disposes the stream when it is done.
        /// </summary>
        private class HtmlStreamWriter : ISimpleControl
        {
            private Func<Stream> getStream;

            public HtmlStreamWriter(Func<Stream> getStream)
            {
                this.getStream = getStream;
            }

            public void WriteHtml(SlimHtmlTextWriter writer)
            {
                using (var reader = new StreamReader(this.getStream(), writer.Encoding))
                {
                    var buffer = new char[32768];
                    // Read returns 0 only at end of stream, and that ends the loop.
                    int c = reader.Read(buffer, 0, buffer.Length);
                    while (c > 0)
                    {
                        writer.Write(buffer, 0, c);
                        c = reader.Read(buffer, 0, buffer.Length);
                    }
                }
            }
        }
    }
}
