/*
 * Context read by a browsable path editor, with an optional application id.
 */
namespace Privobex.BuildMaster.Web.Controls.Plans.ArgumentEditors
{
    public interface IBrowsablePathEditorContext
    {
        int? ApplicationId { get; }
    }
}
