using System.Web.UI;
using Privobex.BuildMaster.Web.Controls.ClientScripting;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// The older pages' jQuery plug-in flags (<see cref="CUtil.GetJQuery"/>): setting one includes the
    /// plug-in's scripts in the page.
    /// </summary>
    public sealed class JQueryIncludes
    {
        private readonly Control control;
        private bool jqModal, defaulter, scrollTo, cluetip;

        internal JQueryIncludes(Control control) => this.control = control;

        public bool IncludejqModal
        {
            get => this.jqModal;
            set => this.jqModal = this.Include(value, ClientScripts.jq123.jqmodal);
        }
        public bool IncludePrivobexDefaulter
        {
            get => this.defaulter;
            set => this.defaulter = this.Include(value, ClientScripts.inedobm_defaulter);
        }
        public bool IncludescrollTo
        {
            get => this.scrollTo;
            set => this.scrollTo = this.Include(value, ClientScripts.scrollTo);
        }
        public bool IncludeCluetip
        {
            get => this.cluetip;
            set => this.cluetip = this.Include(value, ClientScripts.cluetip);
        }

        private bool Include(bool value, ClientResource resource)
        {
            if (value)
                this.control.IncludeClientResourceInPage(resource);
            return value;
        }
    }
}
