using System;
using System.Web.UI;
using Privobex.Diagnostics;
using Privobex.BuildMaster.Extensibility.Variables;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// Base control for variable setters.
    /// </summary>
    public abstract class VariableSetterBase : UserControl
    {
        /// <summary>
        /// Set only through Initialize; there is no public setter.
        /// </summary>
        private VariableSetterContext _SetterContext;

        public VariableSetterBase()
        {
            this.Load += new EventHandler( VariableSetterBase_Load );
        }

        /// <summary>
        /// Gets the context the setter was initialized with.
        /// </summary>
        public VariableSetterContext SetterContext
        {
            get { return _SetterContext; }
        }

        /// <summary>
        /// Initilize the setter.
        /// </summary>
        /// <param name="setterContext"></param>
        public void Initialize( VariableSetterContext setterContext )
        {
            // Initialize must run before Load, and setterContext must not be null.
            if( setterContext == null )
                throw new ArgumentNullException( "context" );

            _SetterContext = setterContext;
        }

        /// <summary>
        /// Gets or sets the value of the variable.
        /// </summary>
        public abstract String VariableValue { get; set; }

        /// <summary>
        /// Throws at Load when Initialize was skipped, so setters never run without a variable
        /// context.
        /// </summary>
        private void VariableSetterBase_Load( object sender, EventArgs e )
        {
            if( _SetterContext == null )
                throw new InvalidOperationException( "Initialize() must be called prior to loading" );
        }
    }
}
