namespace Privobex.Web.Controls
{
    using System;
    using System.Collections.Concurrent;
    using System.ComponentModel;
    using System.Globalization;
    using System.Threading.Tasks;
    using System.Web;
    using Privobex.Web.Handlers;

    /// <summary>
    /// A directive for a server method and its arguments: the arguments travel in the action URL's
    /// query string (arg1, arg2, ...) and are converted back to the method's parameter types when
    /// the URL is requested. One handler per method, so a method's URL stays the same across renders.
    /// </summary>
    public sealed partial class ActionHandlerDirective
    {
        private static readonly ConcurrentDictionary<Delegate, Delegate> handlers = new ConcurrentDictionary<Delegate, Delegate>();

        /// <summary>The handler of an async method; <see cref="GetNavigateUrl"/> uses it when set.</summary>
        private Func<HttpContext, Task> AsyncActionHandler { get; set; }

        public static ActionHandlerDirective Create(Action method)
            => Sync(method, c => method());
        public static ActionHandlerDirective Create<T1>(Action<T1> method, T1 arg1)
            => Sync(method, c => method(Arg<T1>(c, 1)), arg1);
        public static ActionHandlerDirective Create<T1, T2>(Action<T1, T2> method, T1 arg1, T2 arg2)
            => Sync(method, c => method(Arg<T1>(c, 1), Arg<T2>(c, 2)), arg1, arg2);
        public static ActionHandlerDirective Create<T1, T2, T3>(Action<T1, T2, T3> method, T1 arg1, T2 arg2, T3 arg3)
            => Sync(method, c => method(Arg<T1>(c, 1), Arg<T2>(c, 2), Arg<T3>(c, 3)), arg1, arg2, arg3);
        public static ActionHandlerDirective Create<T1, T2, T3, T4>(Action<T1, T2, T3, T4> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
            => Sync(method, c => method(Arg<T1>(c, 1), Arg<T2>(c, 2), Arg<T3>(c, 3), Arg<T4>(c, 4)), arg1, arg2, arg3, arg4);

        public static ActionHandlerDirective CreateAsync(Func<Task> method)
            => Async(method, c => method());
        public static ActionHandlerDirective CreateAsync<T1>(Func<T1, Task> method, T1 arg1)
            => Async(method, c => method(Arg<T1>(c, 1)), arg1);
        public static ActionHandlerDirective CreateAsync<T1, T2>(Func<T1, T2, Task> method, T1 arg1, T2 arg2)
            => Async(method, c => method(Arg<T1>(c, 1), Arg<T2>(c, 2)), arg1, arg2);
        public static ActionHandlerDirective CreateAsync<T1, T2, T3>(Func<T1, T2, T3, Task> method, T1 arg1, T2 arg2, T3 arg3)
            => Async(method, c => method(Arg<T1>(c, 1), Arg<T2>(c, 2), Arg<T3>(c, 3)), arg1, arg2, arg3);
        public static ActionHandlerDirective CreateAsync<T1, T2, T3, T4>(Func<T1, T2, T3, T4, Task> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
            => Async(method, c => method(Arg<T1>(c, 1), Arg<T2>(c, 2), Arg<T3>(c, 3), Arg<T4>(c, 4)), arg1, arg2, arg3, arg4);

        private static ActionHandlerDirective Sync(Delegate method, ProcessRequestDelegate handler, params object[] args)
        {
            if (method == null)
                throw new ArgumentNullException(nameof(method));
            var directive = new ActionHandlerDirective { ActionHandler = (ProcessRequestDelegate)Cached(method, handler) };
            AddArguments(directive, args);
            return directive;
        }

        private static ActionHandlerDirective Async(Delegate method, Func<HttpContext, Task> handler, params object[] args)
        {
            if (method == null)
                throw new ArgumentNullException(nameof(method));
            var directive = new ActionHandlerDirective { AsyncActionHandler = (Func<HttpContext, Task>)Cached(method, handler) };
            AddArguments(directive, args);
            return directive;
        }

        /// <summary>A static method keeps one handler (and so one URL); an instance's method gets a new one. The handler is checked as the method (its page's privileges).</summary>
        private static Delegate Cached(Delegate method, Delegate handler)
        {
            handler = method.Target == null ? handlers.GetOrAdd(method, handler) : handler;
            DynamicHttpHandling.SetCalledMethod(handler, method.Method);
            return handler;
        }

        /// <summary>A null argument is left out of the query string, and comes back as null (or the type's default).</summary>
        private static void AddArguments(ActionHandlerDirective directive, object[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] != null)
                    directive.Arguments["arg" + (i + 1)] = Convert.ToString(args[i], CultureInfo.InvariantCulture);
            }
        }

        private static T Arg<T>(HttpContext context, int index)
        {
            var value = context.Request.QueryString["arg" + index];
            if (value == null)
                return default;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
        }
    }
}
