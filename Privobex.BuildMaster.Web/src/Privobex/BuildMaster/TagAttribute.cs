using System;

namespace Privobex.BuildMaster
{
    /// <summary>
    /// A tag that groups a page with others (in search and documentation); a page may carry several.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class TagAttribute : Attribute
    {
        public TagAttribute(string tag)
        {
            this.Tag = tag;
        }

        public string Tag { get; }
    }
}
