// Replacement for the maker's Privobex.Installer library: only the members this product calls.
namespace Privobex.Installer
{
    /// <summary>Marks an option that a command-line argument /Name=value sets.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class InstallerArgumentAttribute : Attribute
    {
        /// <summary>The value is written to the log as "(hidden)".</summary>
        public bool HideFromLog { get; set; }
    }
}
