/*
 * Marker attribute carrying no data, placed once per class and not inherited.
 */
using System;

namespace Privobex.BuildMaster.Web.WebApplication.Pages
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    internal sealed class ModalPageAttribute : Attribute
    {
    }
}
