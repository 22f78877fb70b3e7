/*
 * Each call creates a new hash algorithm instance through the platform's Create factory; the
 * caller owns it and should dispose it.
 */
#pragma warning disable 1591

using System.Security.Cryptography;

namespace Privobex.BuildMaster
{
    public static class HashFactory
    {
        public static SHA512 GetSHA512()
        {
            return SHA512.Create();
        }
        public static SHA1 GetSHA1()
        {
            return SHA1.Create();
        }
        public static MD5 GetMD5()
        {
            return MD5.Create();
        }
    }
}
