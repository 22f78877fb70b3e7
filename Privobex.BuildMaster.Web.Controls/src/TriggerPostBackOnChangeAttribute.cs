/*
 * Marker attribute with no members, applied at most once per property, not inherited.
 */
using System;
using System.Web.UI.WebControls;

namespace Privobex.BuildMaster.Web.Controls
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class TriggerPostBackOnChangeAttribute : Attribute
    {
    }
}
