/*
 * Lists the installed gadget components whose scope flags share a bit with the requested scope.
 * Each gadget is shown by its declared name and description, links to the gadget editor and, when
 * one is declared, shows an embedded icon.
 */
using System.Linq;
using System.Web;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Gadgets;
using static Privobex.BuildMaster.Util;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class GadgetList : ItemPickList<ExtensionComponent<GadgetPropertiesAttribute>>
    {
        public GadgetList(GadgetScope scope)
        {
            this.GetItemTitle = g => g.Name;
            this.GetItemDescription = g => g.Description;
            this.GetItemNavigateUrl = g =>
                {
                    var type = g.ComponentType;
                    // The type is named as "FullName,AssemblyName" so the editor can load it; zone
                    // and dashboardId are passed on from the current query string, URL-encoded.
                    return "EditGadget.aspx?gadgetType=" + HttpUtility.UrlEncode(type.FullName + ',' + type.Assembly.GetName().Name) + "&zone=" + HttpUtility.UrlEncode(this.Context.Request.QueryString["zone"]) + "&dashboardId=" + HttpUtility.UrlEncode(this.Context.Request.QueryString["dashboardId"]);
                };
            this.GetItemIconUrl = g =>
                {
                    var type = g.ComponentType;
                    var attr = Util.Reflection.GetCustomAttribute<GadgetPropertiesAttribute>(type);
                    // The path joins the assembly's short name and the attribute's resource:
                    // assembly MyGadgets with resource icon.png gives
                    // /Asm/Resources/MyGadgets/icon.png. A missing attribute or an empty resource
                    // yields null.
                    return attr != null && !string.IsNullOrEmpty(attr.IconResource) ? ("/Asm/Resources/" + type.Assembly.GetName().Name + '/' + attr.IconResource) : null;
                };

            // Bitwise overlap test: a gadget scoped to flags A and B is kept when the list is
            // asked for A, and a gadget with no flag in common is dropped.
            this.ItemCollectionSource = ExtensionsManager.GetComponentsByProperties<GadgetPropertiesAttribute>()
                .Where(g => (g.Properties.Scope & scope) != 0);
        }
    }
}
