using System.Web.UI;

namespace Privobex.BuildMaster.Extensibility.Gadgets
{
    /// <summary>
    /// A block drawn on a dashboard. Its settings are the properties marked [Persistent]; it draws
    /// itself for a context, full width or in half the width.
    /// </summary>
    public abstract class GadgetBase
    {
        protected GadgetBase()
        {
        }

        public abstract Control CreateFullSizeGadgetControl(GadgetContext context);

        /// <summary>The gadget in half the width; the full-size control unless a gadget draws a smaller one.</summary>
        public virtual Control CreateHalfSizeGadgetControl(GadgetContext context) => this.CreateFullSizeGadgetControl(context);
    }
}
