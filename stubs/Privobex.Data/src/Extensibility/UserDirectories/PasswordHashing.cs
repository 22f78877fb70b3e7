// Replacement for the maker's user directory library: only the members this product calls.
using System.Security.Cryptography;

namespace Privobex.Extensibility.UserDirectories;

/// <summary>
/// The password hashing user directories call (PBKDF2 and random salts), in the form later .NET
/// versions give it, done with what .NET Framework 4.8 has.
/// </summary>
public static class PasswordHashing
{
    extension(Rfc2898DeriveBytes)
    {
        /// <summary>PBKDF2 (RFC 2898) of the password's UTF-8 bytes.</summary>
        public static byte[] Pbkdf2(string password, byte[] salt, int iterations, HashAlgorithmName hashAlgorithm, int outputLength)
        {
            if (password == null)
                throw new ArgumentNullException(nameof(password));
            using var kdf = new Rfc2898DeriveBytes(System.Text.Encoding.UTF8.GetBytes(password), salt, iterations, hashAlgorithm);
            return kdf.GetBytes(outputLength);
        }
    }

    extension(RandomNumberGenerator)
    {
        /// <summary>Cryptographically strong random bytes.</summary>
        public static byte[] GetBytes(int count)
        {
            var bytes = new byte[count];
            using var rng = RandomNumberGenerator.Create();
            rng.GetBytes(bytes);
            return bytes;
        }
    }
}
