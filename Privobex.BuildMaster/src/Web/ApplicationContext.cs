using System;
using System.Data;
using System.Linq;
using System.Web;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.StoredProcedures;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web;
using Privobex.Web;

namespace Privobex.BuildMaster.Web
{
    /// <summary>
    /// Caches information about the current application reqeust.
    /// </summary>
    public sealed class ApplicationContext
    {
        private const string CacheKey = "Privobex.BuildMaster.Web.ApplicationContext";
        private int applicationId;
        /// <summary>
        /// Lazy defers the database query until Data is first read, and then runs it at most once
        /// per context, so each request hits the database for the application only when needed.
        /// </summary>
        private Lazy<Applications_Extended> getData;

        private ApplicationContext(int applicationId)
        {
            this.applicationId = applicationId;
            // FirstOrDefault gives null for an unknown ID, and then Id falls back to 0 and Name to
            // null.
            this.getData = new Lazy<Applications_Extended>(() => DB.Applications_GetApplication(this.applicationId)); // DB returns the row (null when unknown)
        }

        /// <summary>
        /// Sets a context object that can be retrieved from <see cref="LoadFromRequestItems" />, using the specified application ID.
        /// </summary>
        /// <param name="context">Context for the current web request.</param>
        /// <param name="applicationId">Application ID to store state for.</param>
        /// <exception cref="InvalidOperationException">Value passed into <paramref name="applicationId" /> is not a valid integer.</exception>
        public static void SetForRequest(HttpContext context, string applicationId)
        {
            // A null result means the text is not an integer, so a bad URL fails here instead of
            // later at the query.
            var realApplicationId = AH.ParseInt(applicationId);
            if (realApplicationId == null)
                throw new InvalidOperationException("The application ID specified in the URL of the request must be a valid integer.");

            // Stored in the per-request items, so the context lasts only for this request and a
            // second call replaces the first.
            context.Items[CacheKey] = new ApplicationContext(realApplicationId.Value);
        }
        /// <summary>
        /// Returns an <see cref="ApplicationContext" /> object stored in the items collection of the current HTTP request.
        /// </summary>
        /// <param name="context">Context for the current web request.</param>
        /// <returns>Instance of <see cref="ApplicationContext" /> for the current request.</returns>
        /// <exception cref="InvalidOperationException">Object cannot be found. Ensure it has been stored with <see cref="SetForRequest"/> at an earlier point.</exception>
        public static ApplicationContext LoadFromRequestItems(HttpContext context)
        {
            // The as cast also turns a wrong type under the key into null, which is reported the
            // same as a missing entry.
            var state = context.Items[CacheKey] as ApplicationContext;
            if (state == null)
                throw new InvalidOperationException("An ApplicationContext is required on this page.");
            return state;
        }
        /// <summary>
        /// Returns an <see cref="ApplicationContext" /> object stored in the items collection of the current HTTP request.
        /// </summary>
        /// <param name="context">Context for the current web request.</param>
        /// <returns>Instance of <see cref="ApplicationContext" /> for the current request, or NULL if none is stored.</returns>
        public static ApplicationContext TryLoadFromRequestItems(HttpContext context)
        {
            return context.Items[CacheKey] as ApplicationContext;
        }

        /// <summary>
        /// The older pages' current application: the one set for the request, else the request's
        /// applicationId argument (0 when there is neither).
        /// </summary>
        public static int ApplicationId
        {
            get
            {
                var context = HttpContext.Current;
                if (context == null)
                    return 0;
                return TryLoadFromRequestItems(context)?.applicationId ?? AH.ParseInt(context.Request.QueryString["applicationId"]) ?? 0;
            }
        }
        /// <summary>
        /// The older pages' row of the current application (null when there is none).
        /// </summary>
        public static DataRow ApplicationRow
        {
            get { return StoredProcs.Applications_GetApplication(ApplicationId, null).ExecuteDataRow(); }
        }
        /// <summary>
        /// The older pages' name of the current application.
        /// </summary>
        public static string ApplicationName => ApplicationRow?["Application_Name"] as string;
        /// <summary>
        /// The older pages' deployables of the current application (Deployable_Id, Deployable_Name, ...).
        /// </summary>
        public static DataTable DeployablesTable => ResultForms.Table(DB.Applications_GetDeployables(ApplicationId));

        /// <summary>
        /// Gets the database context for the cached application.
        /// </summary>
        public Applications_Extended Data => this.getData.Value;
        /// <summary>
        /// Gets the ID of the cached application.
        /// </summary>
        public int Id => this.Data?.Application_Id ?? 0;
        /// <summary>
        /// Gets the name of the cached application.
        /// </summary>
        public string Name => this.Data?.Application_Name;
    }
}
