/*
 * Exposes the application id and optional application group id to issue tracker editors.
 */
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;

namespace Privobex.BuildMaster.Web.Controls.Extensions.Internal
{
    public interface IIssueTrackerApplicationConfigurationEditorContext
    {
        int? ApplicationGroupId { get; }
        int ApplicationId { get; }
    }
}
