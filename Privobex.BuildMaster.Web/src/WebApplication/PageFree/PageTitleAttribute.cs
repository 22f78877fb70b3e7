/*
 * Attribute that attaches one title string to a page class; subclasses inherit it, and it cannot
 * be repeated.
 */
using System;

namespace Privobex.BuildMaster.Web.WebApplication.PageFree
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class PageTitleAttribute : Attribute
    {
        public string Title { get; private set; }

        public PageTitleAttribute(string title)
        {
            this.Title = title;
        }
    }
}
