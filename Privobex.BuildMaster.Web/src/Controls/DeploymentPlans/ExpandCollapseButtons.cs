/*
 * Outputs "Expand All" and "Collapse All" links together with an inline script. The script shows
 * or hides every element matching TargetClientSideSelector and then clears or sets the collapsed
 * class on every p.toggle heading marker. OnPreRender registers the tabbed deployment plans client
 * resource with the page, which must implement IClientResourceManagerHost.
 */
using System;
using System.Web.UI;
using Privobex.Web.ClientResources;

namespace Privobex.BuildMaster.Web.Controls.DeploymentPlans
{
    public sealed class ExpandCollapseButtons : Control
    {
        public string TargetClientSideSelector { get; set; }

        public ExpandCollapseButtons()
        {
            this.EnableViewState = false;
        }

        protected override void OnPreRender(EventArgs e)
        {
            ((IClientResourceManagerHost)this.Page).IncludeClientResource(WebApplication.Resources.WebResources.inedobm_tabbeddeploymentplans);
            base.OnPreRender(e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The selector is placed verbatim inside single-quoted JavaScript strings; the link
            // ids "expand" and "collapse" are fixed, so the script binds to the first matching
            // links on the page.
            writer.Write(
@"
<div id=""expandCollapseContainer"">
    <a id=""expand"" href=""#"" title=""Click to expand all action groups."">
        <span>&nbsp;</span>Expand All
    </a> 
    <a id=""collapse"" href=""#"" title=""Click to collapse all action groups."">
        <span>&nbsp;</span>Collapse All
    </a>
</div>
<script type=""text/javascript"">
$('a#expand').click(function () {
    $('" + this.TargetClientSideSelector + @"').show('slow', function () {
        $('p.toggle').removeClass('collapsed');
    });
});

$('a#collapse').click(function () {
    $('" + this.TargetClientSideSelector + @"').hide('slow', function () {
        $('p.toggle').addClass('collapsed');
    });
});
</script>"
            );
        }
    }
}
