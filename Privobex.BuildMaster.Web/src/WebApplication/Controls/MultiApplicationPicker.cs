/*
 * Shows a multi-select list of applications as HTML options grouped under optgroups, and adds
 * select2 to it in the browser. CreateChildControls loads the applications from the database into
 * a field and fills Items, so the list box can match posted selections. RenderContents writes the
 * options again from that field, grouped by group name, and reads whether each option is selected
 * from Items. OnPreRender makes sure the control has an ID and registers the select2 resource.
 * Render then writes a script after the markup that starts select2 on that ID.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Data;
using static Privobex.PrivobexLib.Util;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class MultiApplicationPicker : ListBox
    {
        public MultiApplicationPicker()
        {
            this.SelectionMode = ListSelectionMode.Multiple;
        }

        public string PlaceHolder { get; set; }
        public bool IncludeInactive { get; set; }

        private IEnumerable<Applications_Extended> applications;

        protected override void CreateChildControls()
        {
            // The first filter is passed as null, and IncludeInactive is cast to the indicator
            // passed as the second filter.
            this.applications = DB.Applications_GetApplications(null, (YNIndicator)this.IncludeInactive);
            // HasValue is false for ungrouped applications, so they sort first, then by group
            // name, then by application name; each item shows the name and carries the id as its
            // value.
            this.Items.AddRange((from a in this.applications
                                orderby a.ApplicationGroup_Id.HasValue, a.ApplicationGroup_Name, a.Application_Name
                                select new ListItem(a.Application_Name, a.Application_Id.ToString())
                ).ToArray());
        }
        protected override void RenderContents(HtmlTextWriter writer)
        {
            // A null group name becomes an empty key, so ungrouped applications form one group
            // that sorts first and is written without an optgroup.
            foreach (var group in (from a in this.applications
                                   group a by a.ApplicationGroup_Name ?? string.Empty into g
                                   orderby g.Key
                                   select new { GroupName = g.Key, Applications = from a in g orderby a.Application_Name select new { a.Application_Id, a.Application_Name } }))
            {
                if (!string.IsNullOrEmpty(group.GroupName))
                {
                    writer.AddAttribute("label", group.GroupName);
                    writer.RenderBeginTag("optgroup");
                }

                foreach (var a in group.Applications)
                {
                    writer.AddAttribute("value", a.Application_Id.ToString());
                    // An id with no matching entry in Items is written unselected.
                    var item = this.Items.FindByValue(a.Application_Id.ToString());
                    if (item != null && item.Selected)
                        writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
                    writer.RenderBeginTag(HtmlTextWriterTag.Option);
                    writer.WriteEncodedText(a.Application_Name);
                    writer.RenderEndTag();
                }

                // Closes the optgroup only when one was opened, so the tags stay balanced.
                if (!string.IsNullOrEmpty(group.GroupName))
                {
                    writer.RenderEndTag();
                }
            }
        }
        protected override void OnPreRender(System.EventArgs e)
        {
            if (this.Visible)
            {
                this.EnsureID();
                this.IncludeClientResourceInPage(PrivobexLibWebCR.select2);
            }

            base.OnPreRender(e);
        }
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);

            writer.Write("<script type=\"text/javascript\">");
            writer.Write("$(function(){");
            // The ClientID is used as a jQuery id selector, which is why OnPreRender calls
            // EnsureID.
            writer.Write("$('#{0}').select2(", this.ClientID);
            JavaScript.WriteJson(writer, new
            {
                placeholder = this.PlaceHolder,
                formatResult = JavaScript.Literal("function(item) { var $group = $(item.element).parent('optgroup'); return $group.length ? ($group.attr('label').trim() + ': ' + item.text) : item.text; }")
            });
            writer.Write(");");
            writer.Write("});");
            writer.Write("</script>");
        }
    }
}
