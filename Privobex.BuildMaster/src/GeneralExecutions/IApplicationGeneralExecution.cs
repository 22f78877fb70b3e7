/*
 * General execution that is tied to one application identifier.
 */
namespace Privobex.BuildMaster.GeneralExecutions;

public interface IApplicationGeneralExecution
{
    int ApplicationId { get; }
}
