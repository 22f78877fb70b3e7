namespace Privobex.BuildMaster
{
    public static partial class Util
    {
        public static partial class Variables
        {
            /// <summary>
            /// The scope code (Data.Domains.VariableScope) of the most specific identifier given: an
            /// execution, a build, a release, a deployable, an application, an application group, a server,
            /// an environment, else global.
            /// </summary>
            public static string InferScope(int? environmentId, int? serverId, int? applicationGroupId, int? applicationId, int? deployableId,
                string releaseNumber, string buildNumber, int? executionId)
            {
                if (executionId != null)
                    return Data.Domains.VariableScope.Execution;
                if (!string.IsNullOrEmpty(buildNumber))
                    return Data.Domains.VariableScope.Build;
                if (!string.IsNullOrEmpty(releaseNumber))
                    return Data.Domains.VariableScope.Release;
                if (deployableId != null)
                    return Data.Domains.VariableScope.Deployable;
                if (applicationId != null)
                    return Data.Domains.VariableScope.Application;
                if (applicationGroupId != null)
                    return Data.Domains.VariableScope.ApplicationGroup;
                if (serverId != null)
                    return Data.Domains.VariableScope.Server;
                if (environmentId != null)
                    return Data.Domains.VariableScope.Environment;
                return Data.Domains.VariableScope.Global;
            }
        }
    }
}
