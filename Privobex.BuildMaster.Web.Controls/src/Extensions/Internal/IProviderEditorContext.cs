/*
 * Supplies the server id to a provider editor.
 */
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;

namespace Privobex.BuildMaster.Web.Controls.Extensions.Internal
{
    public interface IProviderEditorContext
    {
        int ServerId { get; }
    }
}
