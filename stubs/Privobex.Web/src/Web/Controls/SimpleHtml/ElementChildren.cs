// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Collections;

namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>Content added to an element through a collection initializer.</summary>
    public sealed class ElementChildren : IEnumerable
    {
        private readonly Element owner;

        internal ElementChildren(Element owner) => this.owner = owner;

        public void Add(object content) => this.owner.AddContent(content);

        public IEnumerator GetEnumerator() => this.owner.Controls.GetEnumerator();
    }
}
