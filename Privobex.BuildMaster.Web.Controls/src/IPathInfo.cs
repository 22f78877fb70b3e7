/*
 * One browse result, with a name to show and the full path it stands for.
 */
namespace Privobex.BuildMaster.Web.Controls
{
    public interface IPathInfo
    {
        string DisplayName { get; }
        string FullPath { get; }
    }
}
