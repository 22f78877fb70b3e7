using System.Data;
using System.Text;
using Privobex.BuildMaster.Data.StoredProcedures;
using Privobex.Data;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The older error log entry page reads a logged message by its Guid, on the database tests/run sets up.
/// </summary>
public sealed class ErrorLogEntryTests
{
    [Fact]
    public void LoggedMessageIsReadBackByItsGuid()
    {
        var category = "execs-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        DB.LogMessages_AddMessage("Disk full", 30, category, Encoding.UTF8.GetBytes("at Agent.Write()"));

        var listed = new StoredProcedure("LogMessages_GetMessages", new GenericDbParameter("@Row_Count", DbType.Int32, -1, ParameterDirection.Input, 1),
            new GenericDbParameter("@Message_Level", DbType.Int32, -1, ParameterDirection.Input, null),
            new GenericDbParameter("@Category_Name", DbType.String, -1, ParameterDirection.Input, category),
            new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, null),
            new GenericDbParameter("@EventListener_Id", DbType.Int32, -1, ParameterDirection.Input, null),
            new GenericDbParameter("@Server_Id", DbType.Int32, -1, ParameterDirection.Input, null)).ExecuteDataRow();

        var row = StoredProcs.LogMessages_GetMessage(new Guid(listed["LogMessage_Guid"].ToString())).ExecuteDataRow();
        Assert.Equal("Disk full", row["Description_Text"]);
        Assert.Equal(30, row["Severity_Level"]);
        Assert.Equal("at Agent.Write()", row["Exception_StackTrace_Text"]);

        Assert.Null(StoredProcs.LogMessages_GetMessage(Guid.NewGuid()).ExecuteDataRow());
    }
}
