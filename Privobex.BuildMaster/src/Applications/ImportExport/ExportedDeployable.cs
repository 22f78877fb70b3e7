/*
 * Turns a deployable's data row and its variables into an object that Newtonsoft.Json can
 * serialize for export. The empty constructor lets the serializer create an instance and fill the
 * settable properties. The other constructor copies the name, the audit users and dates, and the
 * optional import source from the row, then wraps each variable.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;
using Variables = Privobex.BuildMaster.Data.Tables.Variables; // the product namespace Variables hides the type

#nullable enable

[JsonObject]
public sealed class ExportedDeployable
{
    public ExportedDeployable()
    {
    }
    public ExportedDeployable(IDeployableData d, IEnumerable<Variables> variables)
    {
        this.Name = d.Deployable_Name;

        this.CreatedBy = d.CreatedBy_User_Name;
        this.CreatedOn = d.CreatedOn_Date?.GetDateTimeOffset();

        this.ModifiedBy = d.ModifiedBy_User_Name;
        this.ModifiedOn = d.ModifiedOn_Date?.GetDateTimeOffset();

        // Only rows of the imported extended type carry a source application, so for any other row
        // ImportedFromApplication stays null.
        if (d is DeployablesImported_Extended imp)
        {
            this.ImportedFromApplication = imp.ImportedFrom_Application_Name;
        }

        this.Variables = variables.Select(v => new ExportedVariable(v)).ToArray();
    }

    public string? Name { get; set; }

    public string? CreatedBy { get; set; }
    public DateTimeOffset? CreatedOn { get; set; }

    public string? ModifiedBy { get; set; }
    public DateTimeOffset? ModifiedOn { get; set; }

    public string? ImportedFromApplication { get; set; }

    public ExportedVariable[]? Variables { get; set; }
}
