/*
 * Abstract exception base whose subclasses must report the full type name of the exception they
 * stand for; it adds no data of its own.
 */
using System;
using Privobex.BuildMaster.Variables;
using Privobex.BuildMaster.Data;
using Privobex.Web;

namespace Privobex.BuildMaster.Web
{
    /// <summary>
    /// Base class for proxied exceptions.
    /// </summary>
    public abstract class ProxiedException : Exception
    {
        /// <summary>
        /// Gets the Full name (including assembly namespace) of the original exception
        /// </summary>
        /// <value>The original exception type.</value>
        public abstract string OriginalExceptionType { get; }

        protected ProxiedException()
            : base()
        {
        }
    }
}
