namespace Privobex.BuildMaster.Web.WebApplication
{
    partial class WebConfig
    {
        /// <summary>
        /// Whether a workflow step's approvals may be joined so that one of them suffices; a missing or
        /// unparsable value reads as false.
        /// </summary>
        public static bool OrApprovalsEnabled
        {
            get
            {
                bool temp;
                bool.TryParse(i.ReadValue("OrApprovalsEnabled"), out temp);
                return temp;
            }
            set { i.WriteValue("OrApprovalsEnabled", value.ToString()); }
        }
    }
}
