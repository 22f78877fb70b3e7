using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// Settings of the older scheme, named by a scope and a key (DatabaseConfigSource).
/// </summary>
public static partial class DB
{
    /// <summary>The value stored under the scope and key; null when there is none.</summary>
    public static string Configuration_GetValue(string Scope_Name, string Key_Name, string Value_Text) => Context.Default.Configuration_GetValue(Scope_Name, Key_Name, Value_Text);
    public static void Configuration_SetValue(string Scope_Name, string Key_Name, string Value_Text) => Context.Default.Configuration_SetValue(Scope_Name, Key_Name, Value_Text);

    public sealed partial class Context
    {
        public string Configuration_GetValue(string Scope_Name, string Key_Name, string Value_Text) =>
            this.ExecuteScalar<string>("Configuration_GetValue",
            [
                new GenericDbParameter("@Scope_Name", DbType.AnsiString, 50, ParameterDirection.Input, Scope_Name),
                new GenericDbParameter("@Key_Name", DbType.AnsiString, 200, ParameterDirection.Input, Key_Name),
                new GenericDbParameter("@Value_Text", DbType.String, -1, ParameterDirection.InputOutput, Value_Text)
            ], 2);

        public void Configuration_SetValue(string Scope_Name, string Key_Name, string Value_Text) =>
            this.ExecuteNonQuery("Configuration_SetValue",
            [
                new GenericDbParameter("@Scope_Name", DbType.AnsiString, 50, ParameterDirection.Input, Scope_Name),
                new GenericDbParameter("@Key_Name", DbType.AnsiString, 200, ParameterDirection.Input, Key_Name),
                new GenericDbParameter("@Value_Text", DbType.String, -1, ParameterDirection.Input, Value_Text)
            ]);
    }
}
