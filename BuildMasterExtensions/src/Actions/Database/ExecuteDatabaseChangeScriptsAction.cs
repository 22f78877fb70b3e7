using Privobex.Documentation;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.Actions.Database
{
    /// <summary>
    /// Action of the older plans that executes the release's change scripts through a database provider.
    /// </summary>
    [ActionProperties("Execute Database Change Scripts", "Executes the change scripts of the release that have not yet run against a database.", Category = "Database")]
    public sealed class ExecuteDatabaseChangeScriptsAction : ActionBase
    {
        /// <summary>
        /// The database provider the scripts are executed through.
        /// </summary>
        [Persistent]
        public int DatabaseProvider_Id { get; set; }

        public override string ToString() => "Execute the release's change scripts through database provider " + this.DatabaseProvider_Id + ".";

        /// <summary>
        /// The plan shows the action's name and its settings.
        /// </summary>
        public override ExtendedRichDescription GetActionDescription() => new(base.GetActionDescription().ShortDescription, new RichDescription(this.ToString()));
    }
}
