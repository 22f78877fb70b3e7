using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        public sealed partial class Context
        {
            /// <summary>
            /// Runs a procedure by name with the given arguments, for the older
            /// <see cref="StoredProcs"/> commands of procedures that DB does not wrap.
            /// </summary>
            internal IDbDataResult ExecuteProcedure(string procedureName, GenericDbParameter[] args, DatabaseCommandReturnType returnType)
                => this.Execute(procedureName, args, returnType);
        }
    }
}
