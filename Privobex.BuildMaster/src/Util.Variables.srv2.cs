namespace Privobex.BuildMaster
{
    public static partial class Util
    {
        public static partial class Variables
        {
            /// <summary>
            /// The older variable overview's list: each declaration that applies to the context (its application
            /// and environment unset or the ones given), with the definition of its name saved at exactly this
            /// context, if any. Definitions are not kept per release, build or execution, so those narrow nothing.
            /// </summary>
            public static IEnumerable<EnumeratedVariable> EnumerateVariables(int? environmentId, int? serverId, int? applicationGroupId, int? applicationId, int? deployableId,
                string releaseNumber = null, string buildNumber = null, int? executionId = null)
            {
                var definitions = Data.DB.Variables_GetVariableDefinitions()
                    .Where(d => d.Environment_Id == environmentId && d.Server_Id == serverId && d.ApplicationGroup_Id == applicationGroupId
                        && d.Application_Id == applicationId && d.Deployable_Id == deployableId)
                    .ToList();

                return Data.DB.Variables_GetVariableDeclarations(null, null)
                    .Where(d => (d.Application_Id == null || d.Application_Id == applicationId) && (d.Scoped_Environment_Id == null || d.Scoped_Environment_Id == environmentId))
                    .Select(d => new EnumeratedVariable(d, definitions.FirstOrDefault(v => string.Equals(v.Variable_Name, d.Variable_Name, StringComparison.OrdinalIgnoreCase))))
                    .ToList();
            }

            public sealed class EnumeratedVariable(Data.Tables.VariableDeclarations declaration, Data.Tables.VariableDefinitions_Extended definition)
            {
                public string Name => this.Declaration.Variable_Name;
                public Data.Tables.VariableDeclarations Declaration { get; } = declaration;
                public Data.Tables.VariableDefinitions_Extended Definition { get; } = definition;
                public string Value => this.Definition?.Value_Text;
            }
        }
    }
}
