using System;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.Variables;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.Diagnostics;
using IVariableEvaluationContext = Privobex.BuildMaster.Extensibility.VariableFunctions.ILegacyVariableEvaluationContext; // the older context's interface under its present name

namespace Privobex.BuildMaster.Variables
{
    /// <summary>
    /// Encompases a static object that handles all variable replacement done by the system
    /// </summary>
    public static class VariableReplacer
    {
        /// <summary>
        /// Moved to Util.Variables.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="context"></param>
        /// <param name="variableSupportCode"></param>
        [Obsolete("Moved to Util.Variables.", true)]
        public static void ApplyVariableReplacementsToPersistentProperties(IExtensible obj, IVariableEvaluationContext context, string variableSupportCode)
        {
            // Obsolete with error set to true, so any caller fails to compile; this body only
            // forwards and exists to keep the signature resolvable with a pointer to the new home.
            Util.Variables.ApplyVariableReplacementsToPersistentProperties(obj, context, variableSupportCode);
        }

        /// <summary>
        /// Moved to Util.Variables.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="context"></param>
        [Obsolete("Moved to Util.Variables.", true)]
        public static void ApplyVariableReplacementsToPersistentProperties(IExtensible obj, IVariableEvaluationContext context)
        {
            // Same forwarding as the overload above, without the variable support code argument.
            Util.Variables.ApplyVariableReplacementsToPersistentProperties(obj, context);
        }
    }
}
