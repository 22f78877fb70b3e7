using System.Collections.ObjectModel;
using Privobex.Data;

namespace Privobex.BuildMaster.Data;

public static partial class Domains
{
    /// <summary>How a legacy script's parameter is entered (ScriptParameters.ParameterType_Code).</summary>
    [DbDataDomain]
    public static class ScriptParameterTypes
    {
        public const string Standard = "S";

        private static readonly ReadOnlyCollection<string> values = new([Standard]);

        public static IEnumerable<string> GetValues() => values;

        public static string GetName(string code)
        {
            switch (code)
            {
                case Standard: return "Standard";
                default: throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
    }
}
