using System;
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
        public ApplicationCanonicalUrlAttribute(string rootUrl)
            : base(rootUrl, null)
        {
        }

        // The same application path as ApplicationRegexUrlAttribute, with an optional trailing slash.
        public override string FullExpression => new ApplicationRegexUrlAttribute(this.RootUrl, "/?").FullExpression;
    }
}
