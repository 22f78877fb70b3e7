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

    extension(ArgumentException)
    {
        public static void ThrowIfNullOrEmpty(string argument, [System.Runtime.CompilerServices.CallerArgumentExpression(nameof(argument))] string paramName = null)
        {
            if (argument == null)
                throw new ArgumentNullException(paramName);
            if (argument.Length == 0)
                throw new ArgumentException("The value cannot be an empty string.", paramName);
        }
    }

    extension(System.Security.Cryptography.RandomNumberGenerator)
    {
        public static byte[] GetBytes(int count)
        {
            var bytes = new byte[count];
            using var rng = System.Security.Cryptography.RandomNumberGenerator.Create();
            rng.GetBytes(bytes);
            return bytes;
        }
    }

    public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key) => dictionary.TryGetValue(key, out var value) ? value : default;
    public static TValue GetValueOrDefault<TKey, TValue>(this SortedList<TKey, TValue> dictionary, TKey key) => dictionary.TryGetValue(key, out var value) ? value : default;
    public static TValue GetValueOrDefault<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key) => dictionary.TryGetValue(key, out var value) ? value : default;

    extension(System.Net.Http.HttpClient)
    {
        // On net48 an HttpClientHandler without its own proxy goes through WebRequest.DefaultWebProxy.
        public static System.Net.IWebProxy DefaultProxy
        {
            get => System.Net.WebRequest.DefaultWebProxy;
            set => System.Net.WebRequest.DefaultWebProxy = value ?? throw new ArgumentNullException(nameof(value));
        }
    }

    extension(System.Xml.Linq.XDocument)
    {
        public static Task<System.Xml.Linq.XDocument> LoadAsync(Stream stream, System.Xml.Linq.LoadOptions options, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(System.Xml.Linq.XDocument.Load(stream, options));
        }
    }

    extension(ValueTask)
    {
        public static ValueTask<TResult> FromResult<TResult>(TResult result) => new(result);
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
