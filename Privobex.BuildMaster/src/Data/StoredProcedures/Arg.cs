using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>Procedure arguments of the older <see cref="StoredProcs"/> commands, named as the procedure names them.</summary>
internal static class Arg
{
    public static GenericDbParameter Int(string name, int? value, ParameterDirection direction = ParameterDirection.Input) => new(name, DbType.Int32, -1, direction, value);
    public static GenericDbParameter Text(string name, string value, ParameterDirection direction = ParameterDirection.Input) => new(name, DbType.String, -1, direction, value);
    public static GenericDbParameter YN(string name, string value, ParameterDirection direction = ParameterDirection.Input)
        => new(name, DbType.AnsiStringFixedLength, 1, direction, value == null ? null : (YNIndicator)value);
    public static GenericDbParameter YN(string name, YNIndicator? value) => new(name, DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, value);
    public static GenericDbParameter Code(string name, string value) => new(name, DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, value);
    public static GenericDbParameter Date(string name, DateTime? value) => new(name, DbType.DateTime, -1, ParameterDirection.Input, value);
    public static GenericDbParameter Bytes(string name, byte[] value) => new(name, DbType.Binary, -1, ParameterDirection.Input, value);
}
