namespace Privobex.BuildMaster
{
    public static partial class Util
    {
        /// <summary>Concatenates the parts, or gives "" when any part is null.</summary>
        public static string ConcatN(params object[] values) => values == null || values.Any(v => v == null) ? string.Empty : string.Concat(values);
    }
}
