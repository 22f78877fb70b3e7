using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The administration pages' direct edits (AdminEdit) of rows the other pages don't change.
    /// </summary>
    public static partial class DB
    {
        public static void AdminEdit_EditChangeScript(int? Script_Id, string Script_Text) => Context.Default.AdminEdit_EditChangeScript(Script_Id, Script_Text);

        public sealed partial class Context
        {
            /// <summary>Replaces the text of a change script.</summary>
            public void AdminEdit_EditChangeScript(int? Script_Id, string Script_Text)
                => this.ExecuteNonQuery("AdminEdit_EditChangeScript", [IdArg("@Script_Id", Script_Id), new("@Script_Text", DbType.String, -1, ParameterDirection.Input, Script_Text)]);
        }
    }
}
