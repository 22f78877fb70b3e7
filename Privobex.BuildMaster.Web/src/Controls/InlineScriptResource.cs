/*
 * Writes a script tag whose body is an embedded script resource, with placeholders filled in at
 * render time. The resource comes from the named assembly or, without one, from the first ancestor
 * control's assembly that holds a manifest resource of that name. Each control instance reads it
 * once and caches it. A __i_X_ placeholder becomes the client ID of control X, found from the
 * parent, and __r_X_ becomes property X of Replacements; any that cannot be resolved stay
 * unchanged.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.UI;

namespace Privobex.BuildMaster.Web.Controls
{
    [ToolboxData ( "<{0}:InlineScriptResource runat=\"server\"></{0}:InlineScriptResource>" )]
    public sealed class InlineScriptResource : Control
    {
        /// <summary>
        /// The id group cannot contain underscores, so "__i_txtName_" matches with id "txtName" but
        /// an id such as "txt_Name" never matches.
        /// </summary>
        private static readonly Regex IdReplacer = new Regex ( @"__(?<type>i|r)_(?<id>[^_]+)_", RegexOptions.Compiled );

        /// <summary>
        /// Holds only the raw resource text; substitution reruns on every Render, so client IDs and
        /// Replacements values are always current.
        /// </summary>
        private string script = null;

        public string AssemblyName
        {
            get;
            set;
        }
        public string ResourceName
        {
            get;
            set;
        }
        public Object Replacements
        {
            get;
            set;
        }

        protected override void Render ( HtmlTextWriter writer )
        {
            if ( this.script == null ) {
                Assembly containingAssembly = null;
                if ( !String.IsNullOrEmpty ( this.AssemblyName ) ) {
                    containingAssembly = Assembly.Load ( this.AssemblyName );
                }
                else {
                    // look up the parent chain for a control that has a resource matching this resource name
                    Control c = this.Parent;
                    // The search starts at Parent, so this control's own assembly is only checked
                    // if an ancestor shares it.
                    while ( c != null ) {
                        var a = c.GetType ().Assembly;
                        string[] resourceNames = a.GetManifestResourceNames();
                        if ( Array.IndexOf ( resourceNames, this.ResourceName ) >= 0 ) {
                            containingAssembly = a;
                            break;
                        }
                        c = c.Parent;
                    }
                }

                if ( containingAssembly == null )
                    throw new InvalidOperationException ( "Could not load assembly " + this.AssemblyName );

                // GetManifestResourceStream returns null for an unknown name in an explicitly
                // named assembly, and the StreamReader then throws ArgumentNullException.
                using ( var scriptStream = containingAssembly.GetManifestResourceStream ( this.ResourceName ) ) {
                    var reader = new System.IO.StreamReader ( scriptStream );
                    this.script = reader.ReadToEnd();
                }
            }

            string outputScript = IdReplacer.Replace ( this.script, m =>
            {
                if ( !m.Success )
                    return m.Value;

                string type = m.Groups["type"].Value;
                if ( type == "i" ) {
                    // the m.Groups["id"] is an ID reference, so find the actual control ID in the tree
                    string id = m.Groups["id"].Value;
                    Control c = Privobex.BuildMaster.Web.Controls.CUtil.FindControl ( Parent, id, true );
                    if ( c == null )
                        return m.Value; // unchanged

                    // use the client ID
                    return c.ClientID;
                }
                else if ( type == "r" && this.Replacements != null ) {
                    // replace by reflection
                    PropertyInfo property = this.Replacements.GetType().GetProperty ( m.Groups["id"].Value );
                    if ( property == null )
                        return m.Value;

                    // A null property value renders as an empty string, not the placeholder.
                    return ( property.GetValue ( this.Replacements, null ) ?? "" ).ToString();
                }

                return m.Value;
            } );
            writer.AddAttribute ( HtmlTextWriterAttribute.Type, "text/javascript" );
            writer.RenderBeginTag ( HtmlTextWriterTag.Script );
            writer.Write ( outputScript );
            writer.RenderEndTag();
        }
    }
}
