/*
 * Sets the contract for in-progress execution pages: subclasses supply the client-side input and
 * add their own breadcrumb. KnockoutContainerInput is a plain settable holder for the execution
 * id, the action URLs, the redirect and the debug-log permission flag.
 */
using Privobex.Web.Controls;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.WebApplication.Pages.Executions
{
    internal abstract class ExecutionInProgressPageBase : ExecutionPageBase
    {
        public abstract KnockoutContainerInput GetKnockoutContainerInput();
        public abstract void AddBreadcrumb();

        public sealed class KnockoutContainerInput
        {
            public int ExecutionId { get; set; }
            public string UpdateUrl { get; set; }
            public string ReexecuteUrl { get; set; }
            public string ReexecuteFromLastFailedUrl { get; set; }
            public string DetailsUrl { get; set; }
            public string CancelUrl { get; set; }
            public string RedirectUrl { get; set; }
            /// <summary>
            /// Tells the client whether to offer debug-level log entries.
            /// </summary>
            public bool CanShowDebug { get; set; }
        }
    }
}
