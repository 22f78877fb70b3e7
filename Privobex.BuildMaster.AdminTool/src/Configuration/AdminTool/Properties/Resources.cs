using System.Drawing;

namespace Privobex.BuildMaster.Configuration.AdminTool.Properties
{
    /// <summary>
    /// The images of the admin tool's controls, read from the PNGs embedded beside this file
    /// (blank placeholders: the first commit holds no images).
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap status_success => Load(nameof(status_success));
        internal static Bitmap status_warning => Load(nameof(status_warning));
        internal static Bitmap status_spinner => Load(nameof(status_spinner));
        internal static Bitmap status_fail => Load(nameof(status_fail));
        internal static Bitmap StopHS => Load(nameof(StopHS));
        internal static Bitmap PlayHS => Load(nameof(PlayHS));

        private static Bitmap Load(string name) => new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream(name + ".png"));
    }
}
