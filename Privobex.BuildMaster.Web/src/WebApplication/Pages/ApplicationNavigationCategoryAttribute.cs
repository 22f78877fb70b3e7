/*
 * Marks a page class with its primary application navigation category; only one is allowed per
 * class, and subclasses inherit it.
 */
using System;
using Privobex.BuildMaster.Web.WebApplication.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Pages
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    internal sealed class ApplicationNavigationCategoryAttribute : Attribute
    {
        public ApplicationNavigationCategoryAttribute(Controls.CoreLayout.PrimaryApplicationNavigationCategory primary)
        {
            this.Primary = primary;
        }

        /// <summary>
        /// The category given to the constructor, fixed for the life of the attribute.
        /// </summary>
        public Controls.CoreLayout.PrimaryApplicationNavigationCategory Primary { get; }
    }
}
