using System.Collections;
using System.Collections.Generic;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    /// <summary>
    /// The older pages' breadcrumb: filled with a collection initializer of text and URL pairs and
    /// shown as a <see cref="BreadcrumbBanner"/>, whose last item is the heading.
    /// </summary>
    internal sealed class SHIM__Breadcrumb : IEnumerable
    {
        private readonly List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();

        public void Add(string text, string url)
        {
            this.items.Add(new KeyValuePair<string, string>(text, url));
        }

        public BreadcrumbBanner ToBanner(bool linkLastItem = false)
        {
            var banner = new BreadcrumbBanner();
            for (int i = 0; i < this.items.Count - 1; i++)
                banner.Add(this.items[i].Key, this.items[i].Value);

            var last = this.items[this.items.Count - 1];
            banner.Add(last.Key, linkLastItem ? last.Value : null);
            return banner;
        }

        IEnumerator IEnumerable.GetEnumerator() => this.items.GetEnumerator();
    }
}
