/*
 * Shows one setter control per variable row in a table and validates each entry against its
 * variable. Initialize copies the table and builds the controls at once: each row's
 * Variable_Configuration is deserialized into a variable, whose CustomSetterAttribute picks the
 * setter control, with GenericVariableSetter as the fallback, and each setter is paired with a
 * custom validator. On first load setters are filled from Variable_Value; the Get and Set methods
 * then read or write all values by variable name, as a dictionary or as XML.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Privobex.BuildMaster.Extensibility.Variables;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Web.Controls.Extensions;
using System.Data;
using Privobex.BuildMaster.Web;
using System.Collections.Generic;
using System.Xml;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// Variable Overview for setting and validation of application variables.
    /// </summary>
    public sealed partial class VariableOverview : WebControl
    {
        #region Variables
        /// <summary>
        /// A private copy of the rows passed to Initialize, looked up by Variable_Name.
        /// </summary>
        private DataTable _Variables;
        private bool initialized = false;
        #endregion // Variables

        #region Helpers

        /// <summary>
        /// Scans rows in order and returns the first whose Variable_Name equals the name; a name
        /// with no row throws ArgumentOutOfRangeException.
        /// </summary>
        private DataRow getVariableRow( string variableName )
        {
            foreach( DataRow r in _Variables.Rows )
            {
                if( r["Variable_Name"].Equals(variableName) )
                    return r;
            }

            throw new ArgumentOutOfRangeException( variableName + " not found" );
        }
        #endregion // Helpers

        #region Outside initialized
        /// <summary>
        /// Keyed by variable name; a second row with the same name replaces the earlier entry here,
        /// though both rows' controls are still added to the page.
        /// </summary>
        private Dictionary<String, VariableSetterBase> _Setters = new Dictionary<string, VariableSetterBase>();
        /// <summary>
        /// Maps each validator back to its variable name so the shared ServerValidate handler can
        /// find the matching setter.
        /// </summary>
        private Dictionary<CustomValidator, String> _Validators = new Dictionary<CustomValidator, string>();
        #endregion // Outside initialized

        #region Constructor
        public VariableOverview()
        {
            this.Load += new EventHandler( VariableOverview_Load );
        }
        #endregion // Constructor

        #region Public methods

        /// <summary>
        /// Initialize the control with the given DataTable.
        /// </summary>
        /// <param name="variables">Table of variables to use.</param>
        public void Initialize( DataTable variables )
        {
            if( variables == null )
                throw new ArgumentNullException( "variables" );

            if( initialized )
                throw new InvalidOperationException( "Already Initialized." );

            // Copying means later changes to the caller's table don't reach this control.
            _Variables = variables.Copy();
            this.initialized = true;

            // Building controls now lets callers use HasVariables and the value methods right
            // after Initialize; Initialize must run before CreateChildControls, which reads the
            // rows.
            this.EnsureChildControls();
        }

        #endregion // Public Methods

        #region Overrides
        protected override void CreateChildControls()
        {
            // An empty table gets a message instead of a table and no setters, so HasVariables
            // returns false.
            if( this._Variables.Rows.Count == 0 )
            {
                CUtil.Add( this, "No variables need set at this time." );
                return;
            }

            // generate gui
            CUtil.Add( this, "<table cellpadding=\"4\">" );
            for( int i = 0; i < this._Variables.Rows.Count; i++ )
            {
                DataRow r = _Variables.Rows[i];

                VariableBase variable = (VariableBase)Util.Persistence.DeSerializeFromPersistedObjectXml( r["Variable_Configuration"].ToString() );

                Type variableType = variable.GetType();
                String name = r["Variable_Name"].ToString();
                
                CustomSetterAttribute customSetterAttribute = Util.Reflection.GetCustomAttribute<CustomSetterAttribute>( variableType );
                // A setter control named by the variable type's CustomSetterAttribute takes
                // precedence over the generic text box setter.
                if( customSetterAttribute != null )
                    _Setters[name] = (VariableSetterBase)this.Page.LoadControl( customSetterAttribute.ControlType, null );
                else
                    _Setters[name] = (VariableSetterBase)this.Page.LoadControl( typeof( Extensions.Internal.GenericVariableSetter ), null );
                if( _Setters[name] == null )
                    throw new InvalidOperationException( "Unexpected null setter." );

                // Initialize must come before the setter's Load, which throws when no context has
                // been given.
                _Setters[name].Initialize( new VariableSetterContext( variable ) );

                // IDs come from the row index, so the third row gets ctlVariable_2 and
                // vcst_ctlVariable_2; posted values map back only if rows keep the same order on
                // postback.
                _Setters[name].ID = String.Format("ctlVariable_{0}", i);
                // dynamically add variable stuff
                StyledCustomValidator vcst_variable = new StyledCustomValidator();
                vcst_variable.ID = String.Format( "vcst_ctlVariable_{0}", i );
                vcst_variable.ServerValidate += new ServerValidateEventHandler( vcst_variable_ServerValidate );

                // add to index
                _Validators.Add( vcst_variable, name );

                CUtil.Add( this, new object[]{ 
             
                    new LiteralControl( String.Format( "<tr><td><label>{0}</label></td>", HttpUtility.HtmlEncode( name ) ) ),
                    new LiteralControl( "<td>" ),
                    _Setters[name], 
                    vcst_variable, 
                    new LiteralControl( "</td></tr>" )
                });
            }
            CUtil.Add( this, "</table>" );
        }

        /// <summary>
        /// If the variable overview has any setters to display.
        /// </summary>
        public bool HasVariables
        {
            get
            {
                // Calling before Initialize throws rather than reporting no variables.
                if( !initialized )
                    throw new InvalidOperationException( "Not Initialized." );

                return ( this._Setters.Count > 0 );
            }
        }
        #endregion // Overrides

        #region Event Handlers

        void vcst_variable_ServerValidate( object source, ServerValidateEventArgs args )
        {
            CustomValidator v = (CustomValidator)source;

            // The validator that fired leads to its variable name and from there to its setter.
            String variableName = this._Validators[v];
            VariableSetterBase setter = this._Setters[variableName];
            DataRow r = getVariableRow( variableName );
            // A fresh variable is deserialized for each check, so assigning the entered value
            // touches no other copy; only a Valid result passes.
            VariableBase var = (VariableBase)Util.Persistence.DeSerializeFromPersistedObjectXml( r["Variable_Configuration"].ToString() );
            var.Value = setter.VariableValue;
            args.IsValid = ( var.Validate().Equals( VariableValidationResults.Valid ) );
        }

        private void VariableOverview_Load( object sender, EventArgs e )
        {
            if( !initialized )
                throw new InvalidOperationException( "This control must be explicitly Initialized." );

            // On postback the setters keep the posted values, so stored values are loaded only on
            // the first request.
            if( this.Page.IsPostBack )
                return;

            foreach( String s in this._Setters.Keys )
            {
                DataRow r = getVariableRow( s );
                _Setters[s].VariableValue = r["Variable_Value"].ToString();
            }
        }
        #endregion // Event Handlers

        #region Public Setting and Getting Methods

        public Dictionary<String, String> GetVariableValues()
        {
            Dictionary<String, String> values = new Dictionary<String, String>();
            // Only variables with setters appear, keyed by name.
            foreach( String s in this._Setters.Keys )
                values.Add( s, _Setters[s].VariableValue );

            return values;
        }

        public void SetVariableValues( Dictionary<String, String> values )
        {
            foreach( String s in values.Keys )
            {
                // we don't need to have the same dataset as this class, we can have
                // a huge dataset that includes variables that the user doesn't need
                // to set.
                if( _Setters.ContainsKey( s ) )
                    _Setters[s].VariableValue = values[s];
            }
        }

        /// <summary>
        /// Output has the form &lt;Variables&gt;&lt;Variable Name="A"
        /// Value="1"/&gt;&lt;/Variables&gt;, one element per setter, which SetVariablesXml reads
        /// back.
        /// </summary>
        public String GetVariablesXml()
        {
            XmlDocument xDoc = new XmlDocument();
            XmlElement xVariables = xDoc.CreateElement( "Variables" );
            xDoc.AppendChild( xVariables );
            foreach( KeyValuePair<String, VariableSetterBase> kvp in _Setters )
            {
                XmlElement xVariable = xDoc.CreateElement( "Variable" );
                xVariables.AppendChild( xVariable );
                xVariable.SetAttribute( "Name", kvp.Key );
                xVariable.SetAttribute( "Value", kvp.Value.VariableValue );
            }

            return xDoc.OuterXml;
        }

        public void SetVariablesXml( String variablesXml )
        {
            XmlDocument xDoc = new XmlDocument();
            // A null resolver stops the document from loading external resources such as DTDs
            // while parsing.
            xDoc.XmlResolver = null;
            xDoc.LoadXml( variablesXml );

            // The path is relative to the document, so the root element must be Variables;
            // Variable elements whose Name has no setter are ignored.
            XmlNodeList xlVariables = xDoc.SelectNodes( "Variables/Variable" );
            foreach( XmlElement xVariable in xlVariables )
            {
                if( _Setters.ContainsKey( xVariable.Attributes["Name"].Value ) )
                    _Setters[xVariable.Attributes["Name"].Value].VariableValue = xVariable.Attributes["Value"].Value;
            }
        }
        #endregion // Public Setting and Getting Methods
    }
}
