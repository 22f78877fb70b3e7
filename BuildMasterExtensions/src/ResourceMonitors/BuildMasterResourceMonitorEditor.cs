/*
 * Resource monitor editor base with an overridable hook for initial values, which the default
 * implementation ignores.
 */
using Privobex.Extensibility.ResourceMonitors;
using Privobex.Web.Editors;

namespace Privobex.BuildMaster.Extensibility.ResourceMonitors
{
    public abstract class BuildMasterResourceMonitorEditor : ResourceMonitorEditor
    {
        public virtual void BindToInitialValues(string[] initialValues)
        {
        }
    }
}
