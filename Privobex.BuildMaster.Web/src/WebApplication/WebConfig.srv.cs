namespace Privobex.BuildMaster.Web.WebApplication
{
    partial class WebConfig
    {
        /// <summary>
        /// Whether the older execution details page shows an action's links before its description; a
        /// missing or unparsable value reads as false.
        /// </summary>
        public static bool SwapExecutionDetailsColumns
        {
            get
            {
                bool temp;
                bool.TryParse(i.ReadValue("SwapExecutionDetailsColumns"), out temp);
                return temp;
            }
        }
    }
}
