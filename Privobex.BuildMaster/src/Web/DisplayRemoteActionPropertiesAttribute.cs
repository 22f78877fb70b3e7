/*
 * Class-level marker with two flags that say whether the source and target directory properties of
 * a remote action should be displayed.
 */
using System;
using Privobex.BuildMaster;

namespace Privobex.BuildMaster.Web
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class DisplayRemoteActionPropertiesAttribute : Attribute
    {
        public DisplayRemoteActionPropertiesAttribute()
        {
        }

        public bool DisplaySourceDirectory { get; set; }
        public bool DisplayTargetDirectory { get; set; }
    }
}
