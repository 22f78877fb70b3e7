using Privobex.BuildMaster.Data;

namespace Privobex.BuildMaster.Web.Controls
{
    partial class VariableOverview
    {
        /// <summary>
        /// The application group whose variables the values set here are saved as; null saves them
        /// without a scope.
        /// </summary>
        public int? ApplicationGroupId { get; set; }

        /// <summary>
        /// Saves each variable's value as a variable of the application group.
        /// </summary>
        public void UpdateVariables()
        {
            foreach (var variable in this.GetVariableValues())
                DB.Variables_CreateOrUpdateVariableDefinition(variable.Key, applicationGroupId: this.ApplicationGroupId, value: variable.Value);
        }
    }
}
