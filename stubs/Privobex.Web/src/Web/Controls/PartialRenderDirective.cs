// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Linq;
using System.Web.UI;

namespace Privobex.Web.Controls
{
    /// <summary>The parts of a page (one or several controls) to render again when a modal or action completes.</summary>
    public sealed class PartialRenderDirective
    {
        private Control[] targets = [];

        /// <summary>The first (or only) control to render again.</summary>
        public Control Target
        {
            get => this.targets.FirstOrDefault();
            set => this.targets = value == null ? [] : [value];
        }
        /// <summary>Arguments handed to the page on the partial render.</summary>
        public string Data { get; set; }

        /// <summary>A jQuery selector naming every target by client id ("#a,#b"), or null when there is none.</summary>
        public string GetSelector() => this.targets.Length == 0 ? null : string.Join(",", this.targets.Select(t => "#" + t.ClientID));

        public static PartialRenderDirective MultipleTargets(params Control[] targets) => new() { targets = (targets ?? []).Where(t => t != null).Distinct().ToArray() };

        public static implicit operator PartialRenderDirective(Control target) => target == null ? null : new() { Target = target };
    }
}
