/*
 * Describes a tree of text/value items. The drop-down renders a text input, then a script that
 * passes the whole tree as JSON, plus the ItemsName string, to the inedobm_multilevelddl client
 * plugin. The plugin script is registered and the ID is fixed during pre-render, before Render
 * uses ClientID. Each node keeps its children in its own Items list, so the tree can be nested to
 * any depth.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Web.Controls.ClientScripting;

using static Privobex.BuildMaster.Util;
using Privobex.Web;
using Privobex.Web.ClientResources;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class MultiLevelListItem
    {
        public MultiLevelListItem()
        {
            // Items has a private setter and is created here, so callers add children to this list
            // instead of replacing it.
            Items = new List<MultiLevelListItem>();
        }

        public String Text { get; set; }
        public String Value { get; set; }

        public List<MultiLevelListItem> Items { get; private set; }
        public String ItemsName { get; set; }
    }

    public sealed class MultiLevelDropDownList : System.Web.UI.HtmlControls.HtmlInputText
    {
        public MultiLevelDropDownList()
        {
            Items = new List<MultiLevelListItem>();

            PreRender += 
              delegate
              {
                  ((IClientResourceManagerHost)Page).IncludeScript(ClientScripts.inedobm_multilevelddl);
                  EnsureID();
              };
        }

        public List<MultiLevelListItem> Items { get; private set; }
        public String ItemsName { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);

            // The script has no document-ready wrapper; it runs right after the input it targets,
            // which is already in the page above it.
            writer.Write( "<script type=\"text/javascript\">$('#{0}').inedobm_multilevelddl(", this.ClientID );
            JavaScript.WriteJson( writer, Items );
            // ItemsName is escaped for a single-quoted JavaScript string.
            writer.Write( ",'{0}'", CUtil.JavaScript.Escape(ItemsName) );
            writer.Write(");</script>");
        }
    }
}
