// Replacement for the maker's Privobex.Installer library: only the members this product calls.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Privobex.UPack;

namespace Privobex.Installer
{
    /// <summary>The options of an installer: set by its pages, or by arguments /Name=value.</summary>
    public abstract class InstallationOptionsBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The installed version to upgrade from; none means a new install.</summary>
        [InstallerArgument]
        public UniversalPackageVersion UpgradeFromVersion { get; set; }
        public bool Upgrade => this.UpgradeFromVersion != null;

        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal static IEnumerable<PropertyInfo> Arguments(Type type) => type.GetProperties().Where(p => p.IsDefined(typeof(InstallerArgumentAttribute)));

        /// <summary>Sets the option named by "/Name=value" (name in any case); a list takes ';'-separated items.</summary>
        internal void SetArgument(string arg)
        {
            int eq = arg.IndexOf('=');
            if (!arg.StartsWith("/") || eq < 0)
                throw new ArgumentException($"Invalid argument \"{arg}\": expected /Name=value.");
            var name = arg.Substring(1, eq - 1);
            var text = arg.Substring(eq + 1);
            var property = Arguments(this.GetType()).FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException($"Unknown argument: {name}.");
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            object value = type.IsEnum ? Enum.Parse(type, text, true)
                : type == typeof(UniversalPackageVersion) ? UniversalPackageVersion.Parse(text)
                : type == typeof(string[]) ? text.Split(';')
                : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            try
            {
                property.SetValue(this, value);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }
    }
}
