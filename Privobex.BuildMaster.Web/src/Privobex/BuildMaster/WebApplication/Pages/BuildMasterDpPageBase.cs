/*
 * Base class for the application's data pages. The single-parameter form uses one type for both
 * the input and the output data. It works out each page's client resource path from its namespace
 * and supplies the top navigation bar. On initialization it includes either the modal or the
 * non-modal resource set, plus the shared stylesheet and page scripts. When rendering the head, it
 * writes the charset and icon tags, and for modal pages it writes a script call that sets up the
 * modal with the help URL and the sizes from ModalPageAttribute.
 */
using System;
using System.Reflection;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.BuildMaster.WebApplication.Controls;
using Privobex.Licensing;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.DP;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.ViewModels;

namespace Privobex.BuildMaster.WebApplication.Pages
{
    internal abstract class BuildMasterDpPageBase<TViewModel> : BuildMasterDpPageBase<TViewModel, TViewModel> 
        where TViewModel : class, new()
    {
    }

    internal abstract class BuildMasterDpPageBase<TDataIn, TDataOut> : DpPageBase<TDataIn, TDataOut>
        where TDataIn : class, new()
        where TDataOut : class, new()
    {
        protected override string GetBaseResourcePath()
        {
            var type = this.GetType().FullName;
            // A page outside this namespace would produce a wrong path, so it fails here instead.
            if (!type.StartsWith("Privobex.BuildMaster.WebApplication.Pages"))
                throw new InvalidOperationException("Page must be in namespace Privobex.BuildMaster.WebApplication.Pages");

            // Example: "Privobex.BuildMaster.WebApplication.Pages.Admin.Foo" becomes
            // "/pages/admin/foo.cs".
            return (type.Substring("Privobex.BuildMaster.WebApplication".Length).Replace(".", "/") + ".cs").ToLower();
        }

        /// <summary>
        /// This is sealed, so derived pages cannot replace the header.
        /// </summary>
        public sealed override ISimpleControl GetNavigationBar() => new TopNavigationBar();

        protected override void Initialize()
        {
            base.Initialize();

            // Exactly one of the two page-level resource sets is included.
            if (this.IsModal())
                this.IncludeClientResources(WebResources.SimpleModalPage);
            else
                this.IncludeClientResources(WebResources.SimpleNonModalPage);

            this.IncludeClientResource(WebResources.buildmaster_css);
            this.IncludeClientResources(WebResources.BuildMasterDpPage);
        }

        protected override void RenderAdditionalHeadContent(SlimHtmlTextWriter writer)
        {
            writer.WriteLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />");
            writer.WriteLine("<link rel=\"icon\" type=\"image/x-icon\" href=\"/Resources/Images/favicon.ico\" />");

            if (this.IsModal())
            {
                // If the attribute is missing, every size below becomes null.
                var attribute = this.GetType().GetCustomAttribute<ModalPageAttribute>();
                writer.Write("<script type=\"text/javascript\">");
                writer.Write("inedojq_initmodal(");
                new
                {
                    // Empty strings and zeros are turned into null, so the script receives null
                    // instead of 0. For example, Width=775 with no MinimumWidth sends width 775
                    // and minWidth null.
                    helpUrl = this.GetHelpUrl().NullIf(string.Empty),
                    minWidth = attribute?.MinimumWidth.NullIf(0),
                    minHeight = attribute?.MinimumHeight.NullIf(0),
                    width = attribute?.Width.NullIf(0),
                    height = attribute?.Height.NullIf(0)
                }.WriteAsJson(writer);
                writer.Write(");</script>");
            }
        }
    }
}
