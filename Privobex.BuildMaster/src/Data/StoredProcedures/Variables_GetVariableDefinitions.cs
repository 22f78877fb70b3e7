namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// The older call of the promotion page: the variable definitions in effect for a scope, read through
/// <see cref="DB.Variables_GetVariableDefinitions()"/>: each definition whose environment, server, application
/// group, application and deployable are either unset or the ones given. Release and build variables are not
/// definitions, so the release and build numbers narrow nothing.
/// </summary>
public sealed class Variables_GetVariableDefinitions(int? Environment_Id, int? Server_Id, int? ApplicationGroup_Id, int? Application_Id,
    int? Deployable_Id, string Release_Number, string Build_Number, int? Execution_Id)
{
    public IList<Tables.VariableDefinitions_Extended> Execute()
    {
        return DB.Variables_GetVariableDefinitions()
            .Where(v => Applies(v.Environment_Id, Environment_Id) && Applies(v.Server_Id, Server_Id) && Applies(v.ApplicationGroup_Id, ApplicationGroup_Id)
                && Applies(v.Application_Id, Application_Id) && Applies(v.Deployable_Id, Deployable_Id))
            .ToList();
    }

    private static bool Applies(int? definitionScope, int? given) => definitionScope == null || definitionScope == given;
}
