/*
 * Marks a property, at most once and without inheritance, for editing by BrowsablePathEditor,
 * which goes to the CustomEditorAttribute base, and stores the given path-browser type.
 */
using System;
using Privobex.BuildMaster.Web.Controls.Plans.ArgumentEditors;

namespace Privobex.BuildMaster.Web.Controls
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class BrowsablePathAttribute : CustomEditorAttribute
    {
        public BrowsablePathAttribute(Type pathBrowser)
            : base(typeof(BrowsablePathEditor))
        {
            this.PathBrowserType = pathBrowser;
        }

        public Type PathBrowserType { get; }
    }
}
