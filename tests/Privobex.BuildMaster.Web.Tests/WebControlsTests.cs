using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Xunit;

namespace Privobex.BuildMaster.Web.Tests
{
    public class WebControlsTests
    {
        /// <summary>A page holding controls of 001 inside the library's elements; it writes the scripts its controls ask for.</summary>
        private sealed class TestPage : Page, IClientResourceHost
        {
            private readonly ClientResourceManager resources = new ClientResourceManager();

            public ComboSelect Combo { get; } = new ComboSelect { ID = "combo" };
            public bool Changed { get; private set; }

            public void IncludeClientResource(IClientResource resource) => this.resources.IncludeClientResource(resource);

            protected override void OnInit(System.EventArgs e)
            {
                this.Controls.Add(new LiteralControl("<head>"));
                this.Controls.Add(new ResourceTags(this.resources));
                this.Controls.Add(new LiteralControl("</head>"));
                var form = new HtmlForm { ID = "form" };
                this.Controls.Add(form);
                this.Combo.Items.Add(new ListItem("One", "1"));
                this.Combo.Items.Add(new ListItem("Two", "2"));
                this.Combo.SelectedIndexChanged += (s, a) => this.Changed = true;
                form.Controls.Add(new Div(
                    new ImageTextHyperLink { NavigateUrl = "/applications", ImageUrl = "/i.png", AlternateText = "Apps", Text = "All <apps>", ImageLocation = ImageTextHyperLink.ImageLocations.LeftWithText },
                    this.Combo)
                { Class = "box" });
                base.OnInit(e);
            }

            private sealed class ResourceTags : Control
            {
                private readonly ClientResourceManager resources;
                public ResourceTags(ClientResourceManager resources) => this.resources = resources;
                protected override void Render(HtmlTextWriter writer) => this.resources.Render(writer);
            }
        }

        [Fact]
        public void Page_RendersControlsAndTheirScriptsInDependencyOrder()
        {
            var html = System.Text.RegularExpressions.Regex.Replace(PageHost.Get(new TestPage()), @">\s+<", "><");

            Assert.Contains("<div class=\"box\"><a href=\"/applications\"><div><img src=\"/i.png\" alt=\"Apps\" style=\"vertical-align:middle;\" />"
                + "<span style=\"vertical-align: middle; margin-left: 5px;\">All &lt;apps&gt;</span></div></a><select id=\"combo\" name=\"combo\">", html);
            Assert.Contains("<option value=\"2\">Two</option>", html);
            int jquery = html.IndexOf("jquery.min.js");
            int select2 = html.IndexOf("select2.min.js");
            int combo = html.IndexOf("inedojq_comboselect.js");
            Assert.True(jquery >= 0 && jquery < select2 && select2 < combo, html);
            Assert.Equal(jquery, html.LastIndexOf("jquery.min.js"));
        }

        [Fact]
        public void ComboSelect_PostBack_RaisesSelectedIndexChanged()
        {
            var page = new TestPage { EnableViewStateMac = false };
            PageHost.Post(page, new NameValueCollection { { "__EVENTTARGET", "" }, { "combo", "2" } });

            Assert.True(page.Changed);
            Assert.Equal("2", page.Combo.SelectedValue);
        }

        [Fact]
        public void ItemPickList_WritesOneEncodedLinkPerItem()
        {
            var list = new Privobex.BuildMaster.Web.Controls.ItemPickList<string>
            {
                ItemCollectionSource = new[] { "a<b", "c" },
                GetItemTitle = s => s,
                GetItemDescription = s => "about " + s,
                GetItemNavigateUrl = s => "/pick?item=" + s
            };

            var html = list.ToString();

            Assert.Equal("<div><div class=\"pick-list\">"
                + "<a class=\"pick-list-item\" href=\"/pick?item=a&lt;b\"><div class=\"title\">a&lt;b</div><div class=\"description\">about a&lt;b</div></a>"
                + "<a class=\"pick-list-item\" href=\"/pick?item=c\"><div class=\"title\">c</div><div class=\"description\">about c</div></a>"
                + "</div></div>", html);
        }

        private static void Greet(HttpContext context) => context.Response.Write("hello " + context.Request.QueryString["name"]);

        [Fact]
        public void ActionHandlerDirective_UrlReachesItsDelegateWithArguments()
        {
            var directive = new ActionHandlerDirective { ActionHandler = Greet };
            directive.Arguments["name"] = "a&b";
            var url = directive.GetNavigateUrl();

            Assert.StartsWith("/0x44/", url);
            var output = PageHost.Run(null, "GET", url, null,
                ctx => DynamicHttpHandling.GetHttpHandler(new GetHandlerParams(ctx, null, null, null)));
            Assert.Equal("hello a&b", output);
        }

        [Fact]
        public void DpEndPoint_TemplatedUrl_ReachesItsMethodWithTheUrlArgument()
        {
            var endpoints = new Privobex.Web.DP.DpEndPointHandler(typeof(Privobex.Web.DP.DpEndPointHandler).Assembly);
            var output = PageHost.Run(null, "GET", "/api/jalvoria/1000/42", null,
                ctx => endpoints.GetHttpHandler(new GetHandlerParams(ctx, null, null, null)));
            Assert.Equal("42", output);
        }

        [Fact]
        public void DelegateUrl_OfUnregisteredMethod_IsNotRouted()
        {
            var output = PageHost.Run(null, "GET", "/0x44/mscorlib/System.Environment/Exit", null,
                ctx => DynamicHttpHandling.GetHttpHandler(new GetHandlerParams(ctx, null, null, null)) ?? new NotFound());
            Assert.Equal("none", output);
        }

        private sealed class NotFound : IHttpHandler
        {
            public bool IsReusable => true;
            public void ProcessRequest(HttpContext context) => context.Response.Write("none");
        }
    }
}
