/*
 * An exception for a user directory that failed to load, keeping the directory's name and id from
 * its row.
 */
using Privobex.BuildMaster.Data.Tables;

namespace Privobex.BuildMaster.Web.Security
{
    public sealed class UserDirectoryLoadException : System.Exception
    {
        /// <summary>
        /// The inner exception carries the actual load failure.
        /// </summary>
        public UserDirectoryLoadException(Data.Tables.UserDirectories d, System.Exception inner) : base("User directory failed to load", inner)
        {
            this.Name = d.UserDirectory_Name;
            this.Id = d.UserDirectory_Id;
        }
        public string Name { get; }
        public int Id { get; }
    }
}
