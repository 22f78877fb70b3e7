/*
 * Lets extension assemblies built against other versions of the core, web control and shared
 * library assemblies bind to the copies already loaded. EnableAssemblyBinding hooks the app
 * domain's AssemblyResolve event once; the handler then answers any failed load whose simple name
 * and public key token match one of the three, ignoring the requested version.
 */
using System;
using System.Collections;
using System.Reflection;
using Privobex.BuildMaster.Web.Controls;

namespace Privobex.BuildMaster.Extensibility
{
    public static class CoreRedirection
    {
        private static readonly Assembly PrivobexLib = typeof(Privobex.PrivobexLib).Assembly;
        private static readonly Assembly BuildMasterCore = typeof(Privobex.BuildMaster.Util).Assembly;
        private static readonly Assembly WebControls = typeof(ControlResources).Assembly;

        /// <summary>
        /// Guards against attaching the handler twice; nothing here detaches the handler or resets
        /// this flag.
        /// </summary>
        private static bool isEnabled;

        public static void EnableAssemblyBinding()
        {
            if (isEnabled)
                throw new InvalidOperationException("Assembly binding redirection is already enabled.");

            isEnabled = true;

            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name);

            var core = BuildMasterCore.GetName();
            var wc = WebControls.GetName();
            var il = PrivobexLib.GetName();
            // Token arrays are compared element by element, since two separate byte arrays are
            // never reference-equal; two null tokens also count as equal.
            var comparer = StructuralComparisons.StructuralEqualityComparer;

            if (name.Name == core.Name && comparer.Equals(name.GetPublicKeyToken(), core.GetPublicKeyToken()))
                return BuildMasterCore;

            if (name.Name == wc.Name && comparer.Equals(name.GetPublicKeyToken(), wc.GetPublicKeyToken()))
                return WebControls;

            if (name.Name == il.Name && comparer.Equals(name.GetPublicKeyToken(), il.GetPublicKeyToken()))
                return PrivobexLib;

            // Null leaves the request unresolved by this handler, so the load proceeds as it would
            // without it.
            return null;
        }
    }
}
