using System;

namespace Privobex.BuildMaster.Extensibility.Gadgets
{
    /// <summary>The dashboards a gadget may be placed on.</summary>
    [Flags]
    public enum GadgetScope
    {
        None = 0,
        Master = 1,
        ApplicationGroup = 2,
        Application = 4,
        Release = 8,
        Build = 16,

        // The older names: a gadget that needs the application (on its application's, release's
        // and build's dashboards), one drawn over every application, and the build dashboards.
        ApplicationSpecific = Application | Release | Build,
        FullSize = Master | ApplicationGroup,
        Builds = Build
    }
}
