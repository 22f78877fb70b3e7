namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs UserConfiguration_SetValue through <see cref="DB.UserConfiguration_SetValue"/>.
/// </summary>
public sealed class UserConfiguration_SetValue(string User_Name, string Key_Name, string Value_Text)
{
    public void Execute() => DB.UserConfiguration_SetValue(User_Name, Key_Name, Value_Text);
    public void ExecuteNonQuery() => DB.UserConfiguration_SetValue(User_Name, Key_Name, Value_Text);
}
