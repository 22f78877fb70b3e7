using System.Security.Cryptography.X509Certificates;

namespace Privobex.BuildMaster;

/// <summary>Members of newer .NET that this part calls and net48 lacks.</summary>
internal static class Polyfills
{
    extension(OperatingSystem)
    {
        public static bool IsLinux() => Environment.OSVersion.Platform == PlatformID.Unix && File.Exists("/proc/version");
    }

    extension(ArgumentNullException)
    {
        public static void ThrowIfNull(object argument, [System.Runtime.CompilerServices.CallerArgumentExpression(nameof(argument))] string paramName = null)
        {
            if (argument == null)
                throw new ArgumentNullException(paramName);
        }
    }

    extension(Type type)
    {
        public bool IsAssignableTo(Type targetType) => targetType?.IsAssignableFrom(type) ?? false;
    }

    extension(X509Certificate2)
    {
        // net48 has no PEM key import: a PEM certificate can't be loaded there (callers fall back as on any load failure).
        public static X509Certificate2 CreateFromPemFile(string certPemFilePath, string keyPemFilePath) =>
            throw new PlatformNotSupportedException("PEM certificates with a key file need a newer .NET; use a PFX file.");

        public static X509Certificate2 CreateFromEncryptedPemFile(string certPemFilePath, ReadOnlySpan<char> password, string keyPemFilePath) =>
            throw new PlatformNotSupportedException("PEM certificates with a key file need a newer .NET; use a PFX file.");
    }
}
