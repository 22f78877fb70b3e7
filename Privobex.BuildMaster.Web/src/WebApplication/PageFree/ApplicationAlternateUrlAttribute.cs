/*
 * Marks a page class with an alternate URL; several can be applied, and
 * ApplicationAlternateUrlHandler redirects each one to the class's canonical URL.
 */
using System;

namespace Privobex.BuildMaster.Web.WebApplication.PageFree
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    internal sealed class ApplicationAlternateUrlAttribute : Attribute
    {
        public ApplicationAlternateUrlAttribute(string alternateUrl)
        {
            this.AlternateUrl = alternateUrl;
        }

        public string AlternateUrl { get; private set; }
    }
}
