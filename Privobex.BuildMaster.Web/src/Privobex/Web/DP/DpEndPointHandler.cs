/*
 * Routes HTTP requests to public instance methods of the non-abstract subclasses found in an
 * assembly. At construction, RegisterAssembly builds each method's URL templates by joining
 * [ApiUrl] parts from the base classes down to the method. Templates with no {name} parts go into
 * one ApiMethodStore, and templates with {name} parts are turned into regex patterns with named
 * groups and go into the other. Per request, GetHttpHandler parses the verb, searches the literal
 * store and then the regex store, and converts the captured segments to the parameter types. It
 * returns a handler that creates a fresh instance of the method's type, sets Context, invokes the
 * method and writes the result as text or JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using Privobex.Diagnostics;
using Privobex.Licensing;
using Privobex.Web.Handlers;
using System.IO;
using System.Linq.Expressions;
using Newtonsoft.Json;
using System.Reflection.Emit;
using System.Text.RegularExpressions;

namespace Privobex.Web.DP
{
    /// <summary>
    /// Creates a new HTTP endpoint for DP based on types.
    /// </summary>
    public class DpEndPointHandler : Handler
    {
        /// <summary>
        /// Returns the type's [ApiUrl] part with trailing slashes removed, or "" when that part is
        /// null; JalvoRia, for example, yields "/api/jalvoria". A type without the attribute gets a
        /// fixed prefix followed by its URL-encoded full name.
        /// </summary>
        internal static string GetBaseUrl(Type typ)
        {
            var api = typ.GetCustomAttribute<ApiUrlAttribute>();
            if (api != null)
                return (api.UrlPart ?? "").TrimEnd('/');
            return "/0x56/" + HttpUtility.UrlEncode(typ.FullName);
        }

        protected DpEndPointHandler()
        {
        }
        public DpEndPointHandler(Assembly assembly)
        {
            this.RegisterAssembly(assembly);
        }

        public HttpContext Context { get; private set; }

        /// <summary>
        /// Holds templates with no {name} parts, keyed by the joined URL; Search still applies each
        /// key as a regex pattern.
        /// </summary>
        private readonly ApiMethodStore canonicalMethodUrls = new ApiMethodStore(regexMode:false);
        /// <summary>
        /// Holds templates that had {name} parts, keyed by the generated pattern, which has one
        /// named group per argument.
        /// </summary>
        private readonly ApiMethodStore regexMethodUrls = new ApiMethodStore(regexMode:true);

        /// <summary>
        /// @DP Gets the HTTP handler for the specified URL.  Just passes the request off to create a destination for that request.
        /// </summary>
        public sealed override IHttpHandler GetHttpHandler(GetHandlerParams args)
        {
            // The verb is parsed case-insensitively, so "get" and "GET" map alike. A verb with no
            // enum member throws before any URL is tested, including for /dpep.
            ApiHttpMethod httpMethod;
            if (!Enum.TryParse(args.Context.Request.HttpMethod, true, out httpMethod))
                throw new InvalidOperationException("Unknown HTTP Method:" + args.Context.Request.HttpMethod);

            // @DP special case for /dpep request: prints the list of APIs this handler understands
            if(args.Url == "/dpep")
            {
                // Lists only the regex store's keys and entries, with each entry written as the
                // tuple's (verbs, method) text.
                return new DelegatingHttpHandler((ctx) =>
                {
                    ctx.Response.ContentType = "text/plain";
                    this.regexMethodUrls.Debug(ctx.Response.Output);
                }, false);
            }

            // Both stores match by Regex.Match with a pattern anchored to the whole URL, so a
            // template matches only a URL it covers entirely.
            Match urlMatch;
            // The literal store is searched first, so a URL that matches a literal template never
            // reaches the regex patterns. urlMatch comes from whichever store returned the method.
            MethodInfo handlerMethod =
                this.canonicalMethodUrls.Search(args.Url, httpMethod, out urlMatch)
                ?? this.regexMethodUrls.Search(args.Url, httpMethod, out urlMatch);
            if (handlerMethod == null)
                return null;

            // Only the method's own attribute is checked. Without LicenseNotRequired, the handler
            // is built to require an active license.
            var isLicensed = handlerMethod.GetCustomAttribute<LicenseNotRequiredAttribute>() == null;

            ParameterInfo[] parameters = handlerMethod.GetParameters();
            // This array is allocated once per lookup and filled from the URL's {arg} parts by
            // parameter name; a parameter the URL does not name reaches the method as null.
            object[] methodArgs = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                // Groups are looked up by parameter name, so a {z} part must name a parameter z.
                // Conversion happens here, before any handler exists: "/api/jalvoria/1000/42"
                // gives int 42, while a segment such as "abc" for an int parameter makes
                // Convert.ChangeType throw FormatException during lookup.
                var urlArg = urlMatch.Groups[parameters[i].Name];
                if (urlArg.Success)
                    methodArgs[i] = Convert.ChangeType(urlArg.Value, parameters[i].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
            }

            return new DelegatingHttpHandler((ctx) =>
            {
                // A new instance is made for every request, so instance fields do not carry over
                // between requests, and the declaring type needs a parameterless constructor that
                // Activator can call.
                var obj = (DpEndPointHandler)Activator.CreateInstance(handlerMethod.DeclaringType); // @DP: context just points to HttpContext created for this request
                obj.Context = ctx;
                var result = handlerMethod.Invoke(obj, methodArgs);
                
                // Value types and strings are written raw as text/plain; any other type is
                // serialized with Json.NET as application/json. A void method reports
                // typeof(void), which is a value type, so it takes the text/plain branch with a
                // null result.
                if (handlerMethod.ReturnType != null)
                {
                    if (handlerMethod.ReturnType.IsValueType || handlerMethod.ReturnType == typeof(string))
                    {
                        ctx.Response.ContentType = "text/plain";
                        ctx.Response.Write(result);
                    }
                    else
                    {
                        ctx.Response.ContentType = "application/json";
                        ctx.Response.Write(JsonConvert.SerializeObject(result));
                    }
                }

            }, secure: false, requiresActiveLicense: isLicensed);
        }

        #region init

        /// <summary>
        /// Called from the public constructor; the stores are filled here and only searched
        /// afterwards.
        /// </summary>
        private void RegisterAssembly(Assembly assembly)
        {
            // Joins two parts with exactly one slash and treats null as empty, so join("/dp/api/",
            // "/v4") gives "/dp/api/v4".
            Func<string, string, string> join = (s1, s2) => (s1 ?? "").TrimEnd('/') + "/" + (s2 ?? "").TrimStart('/');
            
            // find all types that subclass DpEndPointHandler
            foreach (var type in assembly.GetTypes().Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(DpEndPointHandler))))
            {
                // Starts from the concrete type's own [ApiUrl] parts. Every later step is a cross
                // product, so a type with no such parts, or with a base class that has none,
                // registers no methods.
                var baseUrls = type.GetCustomAttributes<ApiUrlAttribute>().Select(url => new {url.UrlPart, url.AllowedMethods}).ToList();

                // Walks the base classes up to, but not including, DpEndPointHandler, prefixing
                // each collected part with each base-class part and OR-ing their verb flags. For
                // ProductV4, its two parts times ProductBase's two give four bases, such as
                // "/dp/api/v4/product" and "/DP/api/v4beta/product".
                for (var inheritanceBaseType = type.BaseType;
                    inheritanceBaseType != typeof (DpEndPointHandler);
                    inheritanceBaseType = inheritanceBaseType.BaseType)
                {
                    baseUrls =
                        inheritanceBaseType.GetCustomAttributes<ApiUrlAttribute>()
                            .Select(url => new { url.UrlPart, url.AllowedMethods })
                            .SelectMany(url => baseUrls.Select(burl => new
                            {
                                UrlPart = join(url.UrlPart, burl.UrlPart),
                                AllowedMethods = url.AllowedMethods | burl.AllowedMethods
                            }))
                        .ToList();
                }

                // Each public instance method, inherited ones included, gets one URL for every
                // pair of its own [ApiUrl] part and a base URL. Methods without the attribute get
                // none.
                foreach (var publicMethod in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    var methodUrls =
                        publicMethod.GetCustomAttributes<ApiUrlAttribute>()
                            .Select(url => new {url.UrlPart, url.AllowedMethods})
                          .SelectMany(url => baseUrls.Select(murl => new
                            {
                                UrlPart = join(murl.UrlPart, url.UrlPart),
                                AllowedMethods = murl.AllowedMethods | url.AllowedMethods
                            }));

                    foreach (var purl in methodUrls)
                    {
                        // Finds the {name} parts. The arg group's Index is the position just after
                        // '{', which the offsets below rely on.
                        var regex = new Regex("\\{(?<arg>[^}]+)}", RegexOptions.Compiled);
                        var booleenArgs = regex.Matches(purl.UrlPart).Cast<Match>().Where(m => m.Success).Select(m => m.Groups["arg"]).ToList();
                        if (booleenArgs.Any())
                        {
                            // use the text before the first arg part
                            string regexPart = purl.UrlPart.Substring(0, booleenArgs.First().Index - 1);
                            // Each pass appends a named group for the argument, then the escaped
                            // literal text up to the next '{' or to the end; the "+ 1" and the
                            // extra "- 1" skip the closing '}' and the next opening '{'. For
                            // example, "/dp/api/v4/product/thousand/{z}" becomes
                            // "/dp/api/v4/product/thousand/(?<z>[^/]+)" with an empty tail.
                            for (var iArgMatch = 0; iArgMatch < booleenArgs.Count; ++iArgMatch)
                            {
                                // An argument matches one path segment: any run of characters
                                // other than '/', captured under the argument's name.
                                regexPart += "(?<" + booleenArgs[iArgMatch].Value + @">[^/]+)"; // @DP: match anything including dots if it's an argument that's not a literal in the URL (e.g. {file})
                                var restStart = booleenArgs[iArgMatch].Index + booleenArgs[iArgMatch].Length + 1;
                                var restText = iArgMatch == booleenArgs.Count - 1
                                    ? purl.UrlPart.Substring(restStart)
                                    : purl.UrlPart.Substring(restStart, booleenArgs[iArgMatch+1].Index - booleenArgs[iArgMatch].Index - booleenArgs[iArgMatch].Length - 1 - 1);
                                regexPart += Regex.Escape(restText);
                            }
                            // Templates that differ only in verb produce the same pattern key.
                            // ProductV4's GET and DELETE "thousand/{z}" therefore share one entry
                            // list, and Search chooses between them by verb.
                            this.regexMethodUrls.Add(regexPart, purl.AllowedMethods, publicMethod); // <- based on method/URL regex
                        }
                        else
                        {
                            this.canonicalMethodUrls.Add(purl.UrlPart, purl.AllowedMethods, publicMethod);
                        }
                    }
                }
            }
        }
 #endregion
        #region helpers

        /// <summary>
        /// Maps each key to every (verbs, method) pair registered under it, in the order they were
        /// added.
        /// </summary>
        internal class ApiMethodStore // this is kind of an ugly hack to use for lookup... basically just a total list of URL=>MethodInfo
        {
            readonly Dictionary<string, List<Tuple<ApiHttpMethod, MethodInfo>>> dict = new Dictionary<string, List<Tuple<ApiHttpMethod, MethodInfo>>>();
            readonly bool regexMode;
            
            public ApiMethodStore(bool regexMode = false)
            {
                this.regexMode = regexMode;
            }

            public void Debug(TextWriter writer)
            {
                foreach (var kvp in this.dict)
                {
                    writer.WriteLine(kvp.Key);
                    foreach (var methods in kvp.Value)
                    {
                        writer.WriteLine(" => " + methods);
                    }
                }
            }

            /// <summary>
            /// Appends rather than replaces, so every duplicate registration is kept and Search
            /// returns the first matching one added.
            /// </summary>
            public void Add(string url, ApiHttpMethod httpMethods, MethodInfo method)
            {
                List<Tuple<ApiHttpMethod, MethodInfo>> methods;
                if (!this.dict.TryGetValue(url, out methods))
                {
                    methods = new List<Tuple<ApiHttpMethod, MethodInfo>>();
                    this.dict.Add(url, methods);
                }

                methods.Add(Tuple.Create(httpMethods, method));
            }

            public MethodInfo Search(string url, ApiHttpMethod httpMethod, out Match match)
            {
                // Keys are tried in dictionary order; a matching key whose entries lack the request
                // verb falls through to the next matching key.
                foreach (var kvp in this.dict)
                {
                    // The key is wrapped in a non-capturing group inside the anchors, so an
                    // alternation within a key still has to cover the whole URL.
                    match = Regex.Match(url, "^(?:" + kvp.Key + ")$");
                    if (!match.Success)
                        continue;

                    foreach (var supportedHttpMethod in kvp.Value)
                    {
                        // Selects an entry whose allowed-verb flags contain the request verb, or
                        // that names no verb at all.
                        if (supportedHttpMethod.Item1 == 0 || (supportedHttpMethod.Item1 & httpMethod) == httpMethod)
                        {
                            return supportedHttpMethod.Item2;
                        }
                    }
                }

                // match is null when nothing is found, so callers test the returned method before
                // reading the match.
                match = null;
                return null;
            }
        }

        internal class RegexApiMethodStore
        {
            readonly List<ApiRegexHttpMethodInfo> methods = new List<ApiRegexHttpMethodInfo>();
            readonly Dictionary<string, ApiRegexHttpMethodInfo> methodPatterns = new Dictionary<string, ApiRegexHttpMethodInfo>();
        }

        private class ApiHttpMethodInfo
        {
            public ApiHttpMethodInfo(MethodInfo handlerMethod, ApiHttpMethod httpMethod)
            {
                this.HandlerMethod = handlerMethod;
                this.HttpMethod = httpMethod;
                this.Factory = GetStaticFactory(handlerMethod.DeclaringType);
            }

            public MethodInfo HandlerMethod { get; private set; }
            public ApiHttpMethod HttpMethod { get; private set; }
            public Func<GetHandlerParams, IHttpHandler> Factory { get; protected set; }

            /// <summary>
            /// Emits a method that ignores its GetHandlerParams argument, calls pageType's public
            /// parameterless constructor and returns the new object as IHttpHandler. Making
            /// pageType the owner lets the emitted code reach members visible to that type.
            /// </summary>
            private static Func<GetHandlerParams, IHttpHandler> GetStaticFactory(Type pageType)
            {
                var dm = new DynamicMethod(string.Empty, typeof(IHttpHandler), new[] { typeof(GetHandlerParams) }, pageType);
                var ilg = dm.GetILGenerator();
                ilg.Emit(OpCodes.Newobj, pageType.GetConstructor(Type.EmptyTypes));
                ilg.Emit(OpCodes.Ret);
                return (Func<GetHandlerParams, IHttpHandler>)dm.CreateDelegate(typeof(Func<GetHandlerParams, IHttpHandler>));
            }
        }
        private class ApiRegexHttpMethodInfo : ApiHttpMethodInfo
        {
            public ApiRegexHttpMethodInfo(string pattern, IEnumerable<string> args, MethodInfo handlerMethod, ApiHttpMethod httpMethod)
                : base(handlerMethod, httpMethod)
            {
                // The pattern is held in a LazyRegex, and the argument names are copied into a
                // read-only list, so later changes to the passed sequence do not reach this entry.
                this.Regex = new LazyRegex(pattern);
                this.Args = new List<string>(args).AsReadOnly();
            }

            public LazyRegex Regex { get; private set; }
            public IList<string> Args { get; private set; }
        }
        #endregion
    }

    [ApiUrl("/api/jalvoria")]
    sealed class JalvoRia : DpEndPointHandler
    {
        /// <summary>
        /// Has no base-class parts, so it registers the literal route "/api/jalvoria/thousand",
        /// which returns 1000.
        /// </summary>
        [ApiUrl("thousand")]
        public int GetThousand()
        {
            return 1000;
        }
        /// <summary>
        /// Registered as the pattern "/api/jalvoria/1000/(?&lt;thousand&gt;[^/]+)", so
        /// "/api/jalvoria/1000/25" calls this overload with 25.
        /// </summary>
        [ApiUrl("1000/{thousand}")]
        public int GetThousand(int thousand)
        {
            return thousand;
        }

    }

    /// <summary>
    /// The class is abstract, so it is not registered itself; its two parts act only as prefixes.
    /// Regex.Match is case-sensitive by default, so every derived route exists under both casings.
    /// </summary>
    [ApiUrl("/dp/api"), ApiUrl("/DP/api")]
    abstract class ProductBase : DpEndPointHandler
    {

    }

    [ApiUrl("v4/product"), ApiUrl("v4beta/product")]
    sealed class ProductV4 : ProductBase
    {
        [ApiUrl("thousand")]
        public int GetThousand()
        {
            return 1000;
        }

        /// <summary>
        /// Two templates times four base URLs register this method under eight patterns, each with
        /// GET added to the base verb flags.
        /// </summary>
        [ApiUrl("thousand/{z}", ApiHttpMethod.Get)]
        [ApiUrl("1000/{z}", ApiHttpMethod.Get)]
        public int GetThousand(int z)
        {
            return z;
        }

        /// <summary>
        /// Shares the "thousand/{z}" patterns with the GET overload above, so a DELETE request to
        /// those URLs reaches this method instead.
        /// </summary>
        [ApiUrl("thousand/{z}", ApiHttpMethod.Delete)]
        public void DeleteThousand(int z) {}
    }

    [ApiUrl("v4patch/product")]
    sealed class ProductV4Patch : ProductBase
    {
        /// <summary>
        /// The two arguments give
        /// "/dp/api/v4patch/product/thousand/(?&lt;zed&gt;[^/]+)/(?&lt;vir&gt;[^/]+)/" followed by
        /// the escaped final literal segment. zed is converted to int, and vir stays a string.
        /// </summary>
        [ApiUrl("thousand/{zed}/{vir}/anusbuster", ApiHttpMethod.Delete)]
        public void DeleteThousand(int zed, string vir) { }
    }

    [ApiUrl("v3/product")]
    sealed class ProductV3 : ProductBase
    {
        [ApiUrl("thousand")]
        public int GetThousand()
        {
            return 1000;
        }

        [ApiUrl("thousand/{z}", ApiHttpMethod.Get)]
        [ApiUrl("1000/{z}", ApiHttpMethod.Get)]
        public int GetThousand(int z)
        {
            return z;
        }

        [ApiUrl("thousand/{z}", ApiHttpMethod.Delete)]
        public void DeleteThousand(int z) { }
    }

}
