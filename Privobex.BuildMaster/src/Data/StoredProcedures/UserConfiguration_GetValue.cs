using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs UserConfiguration_GetValue by name; the value comes back in its Value_Text output.
/// </summary>
public sealed class UserConfiguration_GetValue(string User_Name, string Key_Name, string Value_Text)
    : StoredProcedure("UserConfiguration_GetValue", Arg.Text("@User_Name", User_Name), Arg.Text("@Key_Name", Key_Name), Arg.Text("@Value_Text", Value_Text, ParameterDirection.InputOutput))
{
    public string Value_Text => this.Output<string>("@Value_Text");
}
