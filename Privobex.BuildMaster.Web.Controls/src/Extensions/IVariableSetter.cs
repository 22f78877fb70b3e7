/*
 * Defines controls that set a variable's value as a string, with typed overloads to bind to a
 * specific VariableBase subtype and a default value.
 */
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Variables;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    public interface IVariableSetter
    {
        string VariableValue { get; set; }
    }
    public interface IVariableSetter<TVariable> : IVariableSetter
        where TVariable : VariableBase
    {
        void BindToVariable(TVariable variable, string defaultValue);
    }
    public interface IVariableSetter2<TVariable> : IVariableSetter<TVariable>, IVariableSetter
        where TVariable : VariableBase
    {
        /// <summary>
        /// Adds an overload that also receives an IGenericBuildMasterContext; implementers must
        /// still provide the inherited two-argument overload.
        /// </summary>
        void BindToVariable(IGenericBuildMasterContext context, TVariable variable, string defaultValue);
    }
}
