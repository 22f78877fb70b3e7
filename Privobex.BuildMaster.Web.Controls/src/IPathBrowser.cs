/*
 * Contract for listing the entries found under a path, given a component configuration.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Privobex.BuildMaster.Extensibility;
using Privobex.Extensibility;

namespace Privobex.BuildMaster.Web.Controls
{
    public interface IPathBrowser
    {
        Task<IEnumerable<IPathInfo>> GetPathInfosAsync(string path, IComponentConfiguration config);
    }
}
