/*
 * Exposes the integrated web server's settings as static properties over one private Config
 * instance created for the "IntegratedWebServer" section. Each getter reads, and each setter
 * writes, one named value through that instance. Enabled is stored as boolean text and Prefixes as
 * a string array serialized by Persistence.
 */
using Privobex.Configuration;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Windows.ServiceApplication
{
    internal sealed class IntegratedWebServerConfig : Config
    {
        private static readonly IntegratedWebServerConfig i = new IntegratedWebServerConfig();

        private IntegratedWebServerConfig()
            : base("IntegratedWebServer")
        {
        }

        public static bool Enabled
        {
            get
            {
                // When the read value is coalesced with bool.FalseString, an absent setting reads
                // as false. bool.Parse accepts "True" or "False" in any case and throws
                // FormatException on other text.
                return bool.Parse(Util.CoalesceStr(i.ReadValue("Enabled"), bool.FalseString));
            }
            set
            {
                i.WriteValue("Enabled", value.ToString());
            }
        }
        public static string[] Prefixes
        {
            get
            {
                return Persistence.DeserializeToStringArray(i.ReadValue("Prefixes"));
            }
            set
            {
                i.WriteValue("Prefixes", Persistence.SerializeStringArray(value));
            }
        }
        public static string WebAppPath
        {
            get
            {
                return i.ReadValue("WebAppPath");
            }
            set
            {
                i.WriteValue("WebAppPath", value);
            }
        }
        public static string ReservationUser
        {
            get
            {
                return i.ReadValue("ReservationUser");
            }
            set
            {
                i.WriteValue("ReservationUser", value);
            }
        }
    }
}
