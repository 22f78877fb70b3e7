/*
 * Drop-down list that groups its options under optgroup labels, turns itself into a select2
 * widget, and can submit the form whenever the choice changes. On a valid post it compares the
 * posted value with the id given at construction. It raises SelectedRubbishValueChanged only when
 * the two differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases
{
    internal class PossiblyNonRubbishSelectList : SelectList, ISimplePostControl
    {
        public event EventHandler SelectedRubbishValueChanged;

        /// <summary>
        /// The id that was selected when the control was built. Each post is compared against it.
        /// </summary>
        private int? queryStringId;

        public PossiblyNonRubbishSelectList( IEnumerable<SelectListItem> items, int? selectedId ) : base( items )
        {
            this.queryStringId = selectedId;
        }

        void ISimplePostControl.ProcessValidPost()
        {
            var prevIndex = AH.ParseInt( this.SelectedValue );
            // For example, if the list was built with 5 and the user posts "7", then 7 != 5 and
            // the event fires. If the user re-posts "5", nothing is raised.
            if( prevIndex != queryStringId )
            {
                SelectedRubbishValueChanged?.Invoke( this, EventArgs.Empty );
            }
        }

        protected override void WriteInnerHtml( Privobex.Web.SlimHtmlTextWriter writer )
        {
            // LINQ GroupBy keeps the order in which each key first appears. Items whose group key
            // is blank are written without an optgroup wrapper.
            foreach( var group in Items.GroupBy( i => i.OptionGroup ) )
            {
                if( !String.IsNullOrWhiteSpace( group.Key ) )
                {
                    writer.WriteStartTag( "optgroup" );
                    writer.WriteAttribute( "label", group.Key );
                }

                foreach( var item in group )
                {
                    RenderItem( item, writer, this.SelectedValue );
                }

                if( !String.IsNullOrWhiteSpace( group.Key ) )
                {
                    writer.WriteEndTag();
                }
            }

            // The select2 initialisation script is written inside the list's inner HTML and finds
            // the element by its ClientID.
            writer.Write( "<script type=\"text/javascript\">" );
            writer.Write( $"$('#{this.ClientID}').select2()" );
            if( AutoPostBack )
            {
                string js = "AhValidation.Submit(this,null);";
                // The handler text becomes a quoted JavaScript string literal, which the change
                // callback then runs through eval.
                js = HttpUtility.JavaScriptStringEncode( js, addDoubleQuotes: true );
                writer.Write( $".on('change', function(){{eval({js})}})" );
            }
            writer.Write( ";" );
            writer.Write( "</script>" );
        }

        private static void RenderItem( SelectListItem item, Privobex.Web.SlimHtmlTextWriter writer, string selectedValue )
        {
            writer.WriteStartTag( "option" );
            writer.WriteAttribute( "value", item.Value );
            // An exact match on SelectedValue wins. Only when SelectedValue is null does the
            // item's own Selected flag decide.
            if( selectedValue == item.Value || ( selectedValue == null && item.Selected ) )
            {
                writer.WriteAttribute( "selected", "selected" );
            }

            // Any extra attributes on the item are written after value and selected.
            foreach( var key in item.Attributes.AllKeys )
            {
                writer.WriteAttribute( key, item.Attributes[key] );
            }

            writer.WriteEncodedText( item.Text );
            writer.WriteEndTag();
        }
    }
}
