using System;
using System.Text.RegularExpressions;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.PageFree
{
    /// <summary>
    /// Specifies the URL of an application-scope page free interface: the page is served at
    /// /applications/{id} followed by <see cref="RegexUrlAttribute.RootUrl"/>, and the id is bound
    /// to the page's ApplicationId argument.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ApplicationCanonicalUrlAttribute : RegexUrlAttribute
    {
        private const string ApplicationRootPath = "^/applications/(?<ApplicationId>[0-9]+)";

        public ApplicationCanonicalUrlAttribute(string rootUrl)
            : base(rootUrl, null)
        {
        }

        public override string FullExpression
        {
            get
            {
                var escapedRoot = Regex.Escape(this.RootUrl);
                if (!escapedRoot.StartsWith("/") && escapedRoot != "") escapedRoot = "/" + escapedRoot;
                return ApplicationRootPath + escapedRoot + "/?$";
            }
        }
    }
}
