/*
 * Common base, derived from DynamicListVariableType, for every list source in this document; it
 * adds no members.
 */
using Privobex.BuildMaster.Data.Tables;
using Privobex.Extensibility.VariableTemplates;

namespace Privobex.BuildMaster.Extensibility.VariableTemplates;

public abstract class BuildMasterDynamicListVariableType : DynamicListVariableType
{
}
