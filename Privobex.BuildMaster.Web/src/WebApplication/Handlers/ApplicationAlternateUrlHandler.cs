/*
 * Redirects alternate page URLs under an application to their canonical form. The static
 * constructor scans this assembly once for types marked with alternate URLs and maps each
 * alternate, ignoring case, to the root URL of the same type's canonical attribute. GetHttpHandler
 * strips the prefix matched by ApplicationIdRegex, looks up the remainder, and returns a redirect
 * to the prefix plus the canonical URL, or null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Serialization;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web.WebApplication.Handlers
{
    internal sealed class ApplicationAlternateUrlHandler : Handler
    {
        private static Dictionary<string, string> pageRedirects;

        static ApplicationAlternateUrlHandler()
        {
            pageRedirects = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var type in typeof(BuildMasterHttpModule).Assembly.GetTypes().Where(t => t.GetCustomAttribute<ApplicationAlternateUrlAttribute>() != null))
            {
                var alternateAttributes = type.GetCustomAttributes<ApplicationAlternateUrlAttribute>();
                var canonicalAttribute = type.GetCustomAttribute<ApplicationCanonicalUrlAttribute>();

                foreach (var alternate in alternateAttributes)
                {
                    // Each type with alternates must also carry a canonical attribute, and Add
                    // throws on an alternate URL repeated across types.
                    pageRedirects.Add(alternate.AlternateUrl, canonicalAttribute.RootUrl);
                }
            }
        }

        public override IHttpHandler GetHttpHandler(GetHandlerParams args)
        {
            var match = BuildMasterHttpModule.ApplicationIdRegex.Match(args.Url);
            if (match.Success)
            {
                var strippedUrl = args.Url.Substring(match.Value.Length);
                if (pageRedirects.TryGetValue(strippedUrl, out string redirectUrl))
                {
                    return new RedirectHandler(match.Value + redirectUrl, false, true).GetHttpHandler(args);
                }
            }

            return null;
        }
    }
}
