using System.Collections.Generic;
using Privobex.Web.ClientResources;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages
{
    /// <summary>
    /// Base for the WebForms pages reached at their canonical URL: controls are added to
    /// <see cref="PrivobexPageBase.MainContent"/> in CreateChildControls; a modal page closes itself
    /// through <see cref="CloseModalWindow()"/>.
    /// </summary>
    internal abstract class CanonicalPageBase : PrivobexPageBase
    {
        protected CanonicalPageBase()
        {
        }

        /// <summary>The version of the library's client scripts the page's own script is written for.</summary>
        public virtual ResourceVersion TargetClientResourceVersion => PrivobexLibCR.Versions.jq171;

        public static KeyValuePair<string, object> Arg(string name, object value) => new KeyValuePair<string, object>(name, value);

        public static string BuildBaseUrl<TPage>(params KeyValuePair<string, object>[] args) => HttpArgumentProvider.BuildUrl<TPage>(args);

        /// <summary>Closes the modal window and refreshes the page below it.</summary>
        protected void CloseModalWindow() => this.CloseModalWindow(true);

        protected void CloseModalWindow(bool refreshParent)
        {
            this.CloseModalOptions = new CloseModalOptions { TriggerRefresh = refreshParent };
        }

        /// <summary>Closes the modal window, handing <paramref name="args"/> to the page below it.</summary>
        protected void CloseModalWindowWithArgs(object args)
        {
            this.CloseModalOptions = new CloseModalOptions { CloseModalArgs = args };
        }
    }
}
