/*
 * Answers whether an application with a given name exists, as a boolean. A name with no cached
 * application gives false. Otherwise the result combines the includeInactive argument with the
 * application's active indicator.
 */
using System.ComponentModel;
using System.Data.SqlTypes;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;
using Privobex.Data;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Applications
{
    [ScriptAlias("ApplicationExists")]
    [Description("Returns true if the application with the specified name exists, optionally including inactive applications.")]
    [Tag("applications")]
    public sealed class ApplicationExistsVariableFunction : ScalarVariableFunction
    {
        [VariableFunctionParameter(0)]
        [DisplayName("name")]
        [Description("The name of the application to look for.")]
        public string Name { get; set; }
        /// <summary>
        /// When the argument is omitted this is false, which is the default of bool.
        /// </summary>
        [VariableFunctionParameter(1, Optional = true)]
        [DisplayName("includeInactive")]
        [Description("When false, this function will return false if the specified application exists but is inactive; otherwise, it will return true for inactive applications as well. The default value is false.")]
        public bool IncludeInactive { get; set; }

        protected override object EvaluateScalar(IVariableFunctionContext context)
        {
            Applications_Extended app = ApplicationCache.GetApplication(this.Name);

            if (app == null)
                return false;

            // The flag is converted to YNIndicator so it can be combined with Active_Indicator,
            // and the combined value is cast back to bool for the script.
            YNIndicator include = this.IncludeInactive;
            return (bool)(include || app.Active_Indicator);
        }
    }
}
