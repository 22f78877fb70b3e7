using System;

namespace Privobex.BuildMaster.Extensibility
{
    /// <summary>
    /// Represents the result of loading an extension.
    /// </summary>
    [Serializable]
    public sealed class ExtensionLoadResult
    {
        private readonly Exception[] loadExceptions;

        private ExtensionLoadResult(string extensionPath, string assemblyPath, Exception[] loadExceptions)
        {
            this.ExtensionPath = extensionPath;
            this.AssemblyPath = assemblyPath;
            // An empty exception array is stored as null. Because of this, Loaded depends only on
            // whether at least one exception was given.
            this.loadExceptions = loadExceptions != null && loadExceptions.Length > 0 ? loadExceptions : null;
        }

        /// <summary>
        /// Gets the path to the assembly.
        /// </summary>
        public string AssemblyPath { get; }
        /// <summary>
        /// Gets the path to the extension containing the assembly.
        /// </summary>
        /// <remarks>
        /// This may differ from the assembly path for web applications which have dependencies but are not referenced by BuildMaster.Web.
        /// </remarks>
        public string ExtensionPath { get; }
        /// <summary>
        /// Gets an array of all exceptions that occurred while loading the extension.
        /// </summary>
        public Exception[] LoadExceptions
        {
            // Never returns null. A successful load gets a new empty array each time.
            get { return this.loadExceptions ?? new Exception[0]; }
        }
        /// <summary>
        /// Gets a value indicating whether the extension loaded successfully.
        /// </summary>
        public bool Loaded
        {
            // FromFailedLoad called with no exceptions still produces a result that reports
            // success.
            get { return this.loadExceptions == null; }
        }

        /// <summary>
        /// Creates a successful load result.
        /// </summary>
        /// <param name="extensionPath">Path to the extension.</param>
        /// <param name="assemblyPath">Path to the assembly.</param>
        /// <returns>Load result.</returns>
        internal static ExtensionLoadResult FromSuccessfulLoad(string extensionPath, string assemblyPath)
        {
            return new ExtensionLoadResult(extensionPath, assemblyPath, null);
        }

        /// <summary>
        /// Creates a failed load result.
        /// </summary>
        /// <param name="extensionPath">Path to the extension.</param>
        /// <param name="assemblyPath">Path to the assembly.</param>
        /// <param name="exceptions">Exceptions that occurred while attempting to load the extension.</param>
        /// <returns>Load result.</returns>
        internal static ExtensionLoadResult FromFailedLoad(string extensionPath, string assemblyPath, params Exception[] exceptions)
        {
            return new ExtensionLoadResult(extensionPath, assemblyPath, exceptions);
        }
    }
}
