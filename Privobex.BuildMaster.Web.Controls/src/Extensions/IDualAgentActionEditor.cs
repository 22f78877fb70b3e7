/*
 * Declares settable source and target server selections, each as a nullable server id and a
 * variable name.
 */
using Privobex.BuildMaster.Extensibility.Actions;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    [UndisclosedAttribute]
    public interface IDualAgentActionEditor
    {
        int? SourceServerId { get; set; }
        string SourceServerVariableName { get; set; }
        int? TargetServerId { get; set; }
        string TargetServerVariableName { get; set; }
    }
}
