// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Collections.Concurrent;
using System.Reflection;
using System.Web;
using System.Web.Script.Serialization;

namespace Privobex.Web.Handlers
{
    /// <summary>
    /// The request router: handlers tried in the order they were added, and methods reached by URL
    /// (/0x44/{assembly}/{type}/{method}): a <see cref="ProcessRequestDelegate"/> answers the request itself; a data
    /// method (or an [AjaxMethod]) gets its arguments from the query string, form or JSON body by name, and its
    /// result is written as JSON.
    /// </summary>
    public static class DynamicHttpHandling
    {
        public const string DelegatePrefix = "/0x44/";
        private static readonly List<Func<GetHandlerParams, IHttpHandler>> handlers = new List<Func<GetHandlerParams, IHttpHandler>>();
        private static readonly ConcurrentDictionary<string, Delegate> registered = new ConcurrentDictionary<string, Delegate>(StringComparer.OrdinalIgnoreCase);
        private static int closureCounter;
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Delegate, string> closureUrls = new System.Runtime.CompilerServices.ConditionalWeakTable<Delegate, string>();
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Delegate, MethodInfo> calledMethods = new System.Runtime.CompilerServices.ConditionalWeakTable<Delegate, MethodInfo>();

        public static void AddHandler(Handler handler)
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));
            lock (handlers)
                handlers.Add(handler.GetHttpHandler);
        }

        public static void AddHandler(Func<GetHandlerParams, bool> predicate, Handler handler)
        {
            if (predicate == null)
                throw new ArgumentNullException(nameof(predicate));
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));
            lock (handlers)
                handlers.Add(a => predicate(a) ? handler.GetHttpHandler(a) : null);
        }

        public static void AddHandler(Func<GetHandlerParams, bool> predicate, Func<GetHandlerParams, IHttpHandler> getHandler)
        {
            if (predicate == null)
                throw new ArgumentNullException(nameof(predicate));
            if (getHandler == null)
                throw new ArgumentNullException(nameof(getHandler));
            lock (handlers)
                handlers.Add(a => predicate(a) ? getHandler(a) : null);
        }

        /// <summary>The handler for a request: a delegate URL's, else the first added handler's that takes it, else null.</summary>
        public static IHttpHandler GetHttpHandler(GetHandlerParams args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));
            var url = args.Url ?? string.Empty;
            if (url.StartsWith(DelegatePrefix, StringComparison.OrdinalIgnoreCase))
            {
                var handler = GetDelegateHandler(url);
                if (handler != null)
                    return handler;
            }
            List<Func<GetHandlerParams, IHttpHandler>> snapshot;
            lock (handlers)
                snapshot = handlers.ToList();
            foreach (var getHandler in snapshot)
            {
                var handler = getHandler(args);
                if (handler != null)
                    return handler;
            }
            return null;
        }

        public static string GetProcessRequestDelegateUrl(ProcessRequestDelegate processRequest) => GetDelegateUrl(processRequest);

        public static string GetProcessRequestDelegateUrl(this Delegate processRequest) => GetDelegateUrl(processRequest);

        /// <summary>A delegate that calls another method: its handler reports that method, whose attributes (privileges, licence) the module checks.</summary>
        public static void SetCalledMethod(Delegate processRequest, MethodInfo method) => calledMethods.GetValue(processRequest, _ => method);

        /// <summary>The URL of a method scripts call for data (arguments by name, result as JSON).</summary>
        public static string GetJavascriptDataUrl(Delegate method) => GetDelegateUrl(method);

        private static string GetDelegateUrl(Delegate d)
        {
            if (d == null)
                throw new ArgumentNullException(nameof(d));
            string url;
            var method = d.Method;
            if (d.Target == null && method.IsStatic && method.DeclaringType != null && !method.DeclaringType.IsGenericType)
            {
                url = DelegatePrefix + Uri.EscapeDataString(method.DeclaringType.Assembly.GetName().Name) + "/" + Uri.EscapeDataString(method.DeclaringType.FullName) + "/" + Uri.EscapeDataString(method.Name);
            }
            else
            {
                // The same delegate object keeps the URL it was given first.
                url = closureUrls.GetValue(d, _ => DelegatePrefix + "_/" + System.Threading.Interlocked.Increment(ref closureCounter).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            registered[url] = d;
            return url;
        }

        private static IHttpHandler GetDelegateHandler(string url)
        {
            var key = url.TrimEnd('/');
            if (registered.TryGetValue(key, out var d))
                return CreateHandler(d.Method, d.Target, calledMethods.TryGetValue(d, out var called) ? called : null);
            var method = ResolveStaticMethod(key);
            return method == null ? null : CreateHandler(method, null);
        }

        /// <summary>Finds a static method named by a delegate URL: only an [AjaxMethod] or a request-processing method of an assembly that uses this library.</summary>
        private static MethodInfo ResolveStaticMethod(string url)
        {
            var parts = url.Substring(DelegatePrefix.Length).Split('/');
            if (parts.Length != 3)
                return null;
            var assemblyName = Uri.UnescapeDataString(parts[0]);
            var typeName = Uri.UnescapeDataString(parts[1]);
            var methodName = Uri.UnescapeDataString(parts[2]);
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => string.Equals(a.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase));
            if (assembly == null)
                return null;
            var thisAssembly = typeof(DynamicHttpHandling).Assembly.GetName().Name;
            if (assembly != typeof(DynamicHttpHandling).Assembly && !assembly.GetReferencedAssemblies().Any(a => a.Name == thisAssembly))
                return null;
            var type = assembly.GetType(typeName, false);
            if (type == null)
                return null;
            var candidates = type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == methodName && !m.IsGenericMethodDefinition).ToList();
            return candidates.FirstOrDefault(m => m.GetCustomAttribute<AjaxMethodAttribute>() != null)
                ?? candidates.FirstOrDefault(IsRequestProcessor);
        }

        private static bool IsRequestProcessor(MethodInfo m)
        {
            var p = m.GetParameters();
            return p.Length == 1 && p[0].ParameterType == typeof(HttpContext) && (m.ReturnType == typeof(void) || m.ReturnType == typeof(Task));
        }

        private static IHttpHandler CreateHandler(MethodInfo method, object target, MethodInfo called = null)
        {
            if (IsRequestProcessor(method))
            {
                return new DelegatingHttpHandler(called ?? method, ctx =>
                {
                    var result = method.Invoke(target, new object[] { ctx });
                    return result as Task ?? Task.CompletedTask;
                }, false);
            }
            return new DelegatingHttpHandler(method, ctx => InvokeDataMethodAsync(method, target, ctx), false);
        }

        private static async Task InvokeDataMethodAsync(MethodInfo method, object target, HttpContext context)
        {
            var values = ReadArguments(context.Request);
            var parameters = method.GetParameters();
            var args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var p = parameters[i];
                if (p.ParameterType == typeof(HttpContext))
                {
                    args[i] = context;
                    continue;
                }
                if (!values.TryGetValue(p.Name, out var raw) || raw == null)
                {
                    if (p.HasDefaultValue)
                        args[i] = p.DefaultValue;
                    else if (!p.ParameterType.IsValueType || Nullable.GetUnderlyingType(p.ParameterType) != null)
                        args[i] = null;
                    else
                        throw new ArgumentException("Missing argument: " + p.Name);
                    continue;
                }
                args[i] = ConvertValue(raw, p.ParameterType);
            }

            object result;
            try
            {
                result = method.Invoke(target, args);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
            if (result is Task task)
            {
                await task.ConfigureAwait(true);
                var resultProperty = task.GetType().GetProperty("Result");
                result = resultProperty != null && task.GetType().IsGenericType ? resultProperty.GetValue(task) : null;
            }
            if (method.ReturnType == typeof(void) || method.ReturnType == typeof(Task))
                return;
            context.Response.ContentType = "application/json";
            context.Response.Write(new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(result));
        }

        private static Dictionary<string, object> ReadArguments(HttpRequest request)
        {
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (string key in request.QueryString.AllKeys.Where(k => k != null))
                values[key] = request.QueryString[key];
            if ((request.ContentType ?? string.Empty).StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
                    body = reader.ReadToEnd();
                if (!string.IsNullOrWhiteSpace(body) && new JavaScriptSerializer().DeserializeObject(body) is Dictionary<string, object> json)
                {
                    foreach (var pair in json)
                        values[pair.Key] = pair.Value;
                }
            }
            else
            {
                foreach (string key in request.Form.AllKeys.Where(k => k != null))
                    values[key] = request.Form[key];
            }
            return values;
        }

        internal static object ConvertValue(object raw, Type type)
        {
            if (raw == null)
                return null;
            if (type.IsInstanceOfType(raw))
                return raw;
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (raw is string s)
            {
                if (s.Length == 0 && (underlying != type || !type.IsValueType))
                    return underlying == typeof(string) ? s : null;
                if (underlying.IsEnum)
                    return Enum.Parse(underlying, s, true);
                if (underlying == typeof(bool))
                    return s == "1" || s.Equals("Y", StringComparison.OrdinalIgnoreCase) || s.Equals("on", StringComparison.OrdinalIgnoreCase) || bool.Parse(s);
                if (underlying == typeof(Guid))
                    return Guid.Parse(s);
                if (underlying == typeof(string[]))
                    return s.Split(',');
                var converter = System.ComponentModel.TypeDescriptor.GetConverter(underlying);
                if (converter.CanConvertFrom(typeof(string)))
                    return converter.ConvertFromInvariantString(s);
                return new JavaScriptSerializer().Deserialize(s, underlying);
            }
            var serializer = new JavaScriptSerializer();
            return serializer.ConvertToType(raw, underlying);
        }
    }
}
