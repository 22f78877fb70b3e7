/*
 * Three choices with no explicit numbers, so DoNotOverwrite is 0 and the default.
 */
namespace Privobex.BuildMaster.Applications.ImportExport;

public enum OverwriteBehavior
{
    DoNotOverwrite,
    RenameRestored,
    Merge
}
