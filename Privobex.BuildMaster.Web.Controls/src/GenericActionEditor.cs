/*
 * Builds an action editor for any concrete ActionBase subclass by reflection, with one text box
 * per property marked with PersistentAttribute. Create checks the type, OnInit adds a label and a
 * text box whose ID is the property name, BindActionToForm copies property values into those boxes
 * as strings, and CreateActionFromForm makes a new action and converts each box's text back into
 * its property's type.
 */
using System;
using Privobex.BuildMaster.Extensibility.Actions;
using System.Reflection;
using System.Web.UI.WebControls;
using System.Web.UI;
using Privobex.BuildMaster.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class GenericActionEditor : OldActionEditorBase
    {
        /// <summary>
        /// The private constructor leaves Create as the only way in, so ActionType is always set
        /// and checked.
        /// </summary>
        private GenericActionEditor() { }

        private Type _ActionType;

        public Type ActionType
        {
            get { return _ActionType; }
        }

        public static GenericActionEditor Create( Type actionType )
        {
            // A type that is abstract or doesn't derive from ActionBase is refused, since
            // CreateActionFromForm could not instantiate it as an ActionBase.
            if( !actionType.IsSubclassOf( typeof( ActionBase ) ) || actionType.IsAbstract )
                throw new ArgumentException( "actionType" );

            GenericActionEditor ed = new GenericActionEditor();
            ed._ActionType = actionType;
            return ed;
        }

        protected override void OnInit( EventArgs e )
        {
            foreach( PropertyInfo pi in ActionType.GetProperties() )
            {
                // Properties declared on ActionBase or RemoteActionBase get no box; the other two
                // methods then find no text box for them and leave them unchanged.
                if( pi.DeclaringType != typeof( ActionBase ) && pi.DeclaringType != typeof( RemoteActionBase ) )
                {
                    Privobex.BuildMaster.PersistentAttribute persistentAttrib = null;

                    Attribute[] attributes = pi.GetCustomAttributes( typeof( PersistentAttribute ), true ) as Attribute[];
                    if( attributes != null && attributes.Length > 0 )
                        persistentAttrib = attributes[0] as Privobex.BuildMaster.PersistentAttribute;

                    if( persistentAttrib != null )
                    {
                        Controls.Add( new LiteralControl( pi.Name ) );
                        Controls.Add( new LiteralControl( "<br />" ) );

                        TextBox tb = new TextBox();
                        // Using the property name as the ID is how FindControl in the other
                        // methods pairs each box with its property.
                        tb.ID = pi.Name;
                        tb.Width = 500;
                        Controls.Add( tb );
                        Controls.Add( new LiteralControl( "<br /><br />" ) );
                    }
                }
            }

            base.OnInit( e );
        }

        public override void BindActionToForm( ActionBase action )
        {
            foreach( PropertyInfo pi in ActionType.GetProperties() )
            {
                Privobex.BuildMaster.PersistentAttribute persistentAttrib = null;

                Attribute[] attributes = pi.GetCustomAttributes( typeof( Privobex.BuildMaster.PersistentAttribute ), true ) as Attribute[];
                if( attributes != null && attributes.Length > 0 )
                    persistentAttrib = attributes[0] as Privobex.BuildMaster.PersistentAttribute;

                if( persistentAttrib != null )
                {
                    TextBox tb = FindControl( pi.Name ) as TextBox;
                    if( tb != null )
                    {
                        object val = pi.GetValue( action, null );
                        // A null property value leaves the box as it was.
                        if( val != null )
                            tb.Text = val.ToString();
                    }
                }
            }
        }

        public override ActionBase CreateActionFromForm()
        {
            // ActionType needs a public parameterless constructor, or CreateInstance throws.
            ActionBase action = (ActionBase)Activator.CreateInstance( ActionType );

            foreach( PropertyInfo pi in ActionType.GetProperties() )
            {
                Privobex.BuildMaster.PersistentAttribute persistentAttrib = null;

                Attribute[] attributes = pi.GetCustomAttributes( typeof( Privobex.BuildMaster.PersistentAttribute ), true ) as Attribute[];
                if( attributes != null && attributes.Length > 0 )
                    persistentAttrib = attributes[0] as Privobex.BuildMaster.PersistentAttribute;

                if( persistentAttrib != null )
                {
                    TextBox tb = FindControl( pi.Name ) as TextBox;
                    // Empty text for a value type, including a Nullable type, is skipped, so the
                    // property keeps its default; empty text for a string property sets an empty
                    // string.
                    if( tb != null && !( tb.Text.Length == 0 && pi.PropertyType.IsValueType ) )
                        pi.SetValue( action, ConvertText( tb.Text, pi.PropertyType ), null );
                }
            }

            return action;
        }

        private static object ConvertText( string text, Type propertyType )
        {
            // Nullable types convert to their underlying type, so text "42" for an int? property
            // becomes a boxed int 42; enum names match ignoring case, and text that doesn't
            // convert throws.
            Type t = Nullable.GetUnderlyingType( propertyType ) ?? propertyType;
            if( t.IsEnum )
                return Enum.Parse( t, text, true );
            return Convert.ChangeType( text, t );
        }
    }
}
