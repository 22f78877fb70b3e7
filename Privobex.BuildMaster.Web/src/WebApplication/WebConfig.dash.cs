namespace Privobex.BuildMaster.Web.WebApplication
{
    public sealed partial class WebConfig
    {
        /// <summary>Whether the release and build pages offer to edit their dashboards; true when no value is stored.</summary>
        public static bool DashboardEditingEnabled
        {
            get { return i.ReadBoolean("DashboardEditingEnabled") ?? true; }
            set { i.WriteValue("DashboardEditingEnabled", (bool?)value); }
        }
    }
}
