namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// The styled table of the older pages and gadgets.
    /// </summary>
    public sealed class BuildMasterStyledTable
        : StyledTableBase<BuildMasterStyledTable>
    {
        public BuildMasterStyledTable() { }
    }
}
