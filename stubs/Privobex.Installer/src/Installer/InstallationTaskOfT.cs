// Replacement for the maker's Privobex.Installer library: only the members this product calls.
namespace Privobex.Installer
{
    /// <summary>An installation task with its options.</summary>
    public abstract class InstallationTask<TOptions> : InstallationTask where TOptions : InstallationOptionsBase
    {
        public TOptions Options
        {
            get => (TOptions)this.OptionsBase;
            set => this.OptionsBase = value;
        }
    }
}
