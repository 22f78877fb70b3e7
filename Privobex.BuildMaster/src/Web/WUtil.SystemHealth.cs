using System;
using System.Linq;
using Privobex.BuildMaster.Licensing;

namespace Privobex.BuildMaster.Web
{
    public static partial class WUtil
    {
        /// <summary>What the notification bar and the health page warn about, read from the licence and extensions state.</summary>
        public static class SystemHealth
        {
            /// <summary>No valid licence key, or it has expired.</summary>
            public static bool LicenseError
            {
                get
                {
                    var lic = LicensingInformation.Current;
                    return lic == null || !lic.IsLicenseKeyValid || lic.IsLicenseKeyExpired;
                }
            }

            /// <summary>The licence key is not activated.</summary>
            public static bool ActivationError => LicensingInformation.Current?.IsActivationCodeValid != true;

            /// <summary>Days left before the key expires (int.MaxValue for a key that never expires, 0 with no key).</summary>
            public static int DaysRemainingUntilLicenseExpires
            {
                get
                {
                    var key = LicensingInformation.Current?.LicenseKey;
                    if (key == null)
                        return 0;
                    if (key.ExpiresDate == null)
                        return int.MaxValue;

                    return Math.Max(0, (int)Math.Ceiling((key.ExpiresDate.Value.ToUniversalTime() - DateTime.UtcNow).TotalDays));
                }
            }

            /// <summary>Days left to activate the key: there is no activation grace period, so 0 when it is not activated.</summary>
            public static int DaysRemainingUntilActivationRequired => ActivationError ? 0 : int.MaxValue;

            /// <summary>No service node has registered with the cluster, so nothing runs queued executions.</summary>
            public static bool ServiceError => !Privobex.BuildMaster.Data.DB.ClusterNodes_GetNodes("S").Any();

            /// <summary>The extensions could not all be loaded.</summary>
            public static bool ExtensionsLoadError => Privobex.BuildMaster.Extensibility.ExtensionsManager.GetExtensions().Any(e => e.LoadResult?.Loaded == false);
        }
    }
}
