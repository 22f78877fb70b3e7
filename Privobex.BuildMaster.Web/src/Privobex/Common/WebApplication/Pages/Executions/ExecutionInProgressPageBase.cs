/*
 * An abstract base for execution in-progress pages: each subclass adds its breadcrumb and supplies
 * KnockoutContainerInput, whose URLs let the client script poll, re-run, cancel, open details and
 * redirect.
 */
using System.Web.UI;
using Privobex.Web.PageFree;

namespace Privobex.Common.WebApplication.Pages.Executions
{
    internal abstract class ExecutionInProgressPageBase : ExecutionPageBase
    {
        public abstract KnockoutContainerInput GetKnockoutContainerInput();
        public abstract void AddBreadcrumb();

        protected ExecutionInProgressPageBase()
        {
        }

        /// <summary>
        /// Its property names are in PascalCase, unlike the details page input, and they are
        /// serialized as they stand for the script.
        /// </summary>
        public sealed class KnockoutContainerInput
        {
            public int ExecutionId { get; set; }

            public string UpdateUrl { get; set; }

            public string ReexecuteUrl { get; set; }

            public string ReexecuteFromLastFailedUrl { get; set; }

            public string DetailsUrl { get; set; }

            public string CancelUrl { get; set; }

            public string RedirectUrl { get; set; }
        }
    }
}
