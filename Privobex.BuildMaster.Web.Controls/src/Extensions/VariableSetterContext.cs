/*
 * Carries the variable a setter edits, as handed to VariableSetterBase.Initialize; Variable is
 * virtual so subclasses may supply it another way.
 */
using Privobex.BuildMaster.Extensibility.Variables;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    public class VariableSetterContext
    {
        private VariableBase _Variable;
        public VariableSetterContext( VariableBase variable )
        {
            _Variable = variable;
        }

        public virtual VariableBase Variable
        {
            get { return _Variable; }
        }
    }
}
