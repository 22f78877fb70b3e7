using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// The older error log entry page's call: a logged message read by its Guid.
/// </summary>
public static partial class StoredProcs
{
    public static StoredProcedure LogMessages_GetMessage(Guid LogMessage_Guid)
        => new("LogMessages_GetMessageByGuid", Arg.Text("@LogMessage_Guid", LogMessage_Guid.ToString()));
}
