namespace Privobex.BuildMaster.Web.WebApplication.Pages
{
    /// <summary>
    /// How a page is framed: as a standard page, inside a modal dialog, or within an application's
    /// navigation.
    /// </summary>
    public enum PageRenderMode
    {
        Standard,
        Modal,
        Application
    }
}
