/*
 * Names the three editions an installation can be set up as.
 */
namespace Privobex.BuildMaster.Setup
{
    public enum BuildMasterEdition
    {
        Express,
        Trial,
        LicenseKey
    }
}
