/*
 * Marks a property for editing by FilePathArgumentEditor, passed to the CustomEditorAttribute
 * base, with an IncludeFiles flag stored alongside.
 */
using System;

namespace Privobex.BuildMaster.Web.Controls.Plans
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public sealed class FilePathEditorAttribute : CustomEditorAttribute
    {
        public bool IncludeFiles { get; set; }
        public FilePathEditorAttribute()
            : base(typeof(FilePathArgumentEditor))
        {
        }
    }
}
