/*
 * Builds the full URL regex for a page free interface by putting a pattern that captures a numeric
 * ApplicationId in front of the escaped root and match expression.
 */
using System;
using System.Text.RegularExpressions;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.PageFree
{
    /// <summary>
    /// Specifies the URL to an application-scope page free interface. This class cannot be inherited.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    internal sealed class ApplicationRegexUrlAttribute : RegexUrlAttribute
    {
        /// <summary>
        /// Anchored at the start and matches digits only, so /applications/12 yields ApplicationId
        /// 12.
        /// </summary>
        private const string ApplicationRootPath = "^/applications/(?<ApplicationId>[0-9]+)";

        public ApplicationRegexUrlAttribute(string matchExpression)
            : base(matchExpression)
        {
        }
        public ApplicationRegexUrlAttribute(string rootUrl, string matchExpression)
            : base(rootUrl, matchExpression)
        {
        }

        public override string FullExpression
        {
            get
            {
                var escapedRoot = Regex.Escape(this.RootUrl);
                // Joins a non-empty root with a slash: root builds gives
                // ^/applications/(?<ApplicationId>[0-9]+)/builds; an empty root adds nothing.
                if (!escapedRoot.StartsWith("/") && escapedRoot != "") escapedRoot = "/" + escapedRoot;
                escapedRoot = ApplicationRootPath + escapedRoot;

                if (!string.IsNullOrEmpty(this.MatchExpression))
                {
                    // Appended unescaped, so it stays a regex pattern.
                    escapedRoot += this.MatchExpression;
                }

                // Anchors the end only once.
                if (!escapedRoot.EndsWith("$")) escapedRoot += "$";
                return escapedRoot;
            }
        }
    }
}
