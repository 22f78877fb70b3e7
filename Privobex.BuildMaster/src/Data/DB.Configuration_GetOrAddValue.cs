using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data;

public static partial class DB
{
    /// <summary>The key's stored value; <paramref name="Value_Text"/> is stored and returned when the key has none yet.</summary>
    public static string Configuration_GetOrAddValue(string Key_Name, string Value_Text) => Context.Default.Configuration_GetOrAddValue(Key_Name, Value_Text);

    public sealed partial class Context
    {
        public string Configuration_GetOrAddValue(string Key_Name, string Value_Text) =>
            this.ExecuteRow<string>("Configuration_GetOrAddValue",
            [
                new GenericDbParameter("@Key_Name", DbType.AnsiString, 200, ParameterDirection.Input, Key_Name),
                new GenericDbParameter("@Value_Text", DbType.AnsiString, -1, ParameterDirection.Input, Value_Text)
            ]);
    }
}
