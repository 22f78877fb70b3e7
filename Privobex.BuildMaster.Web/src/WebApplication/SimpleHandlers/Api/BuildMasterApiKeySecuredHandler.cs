/*
 * Adapts the library's API-key-secured handler base for this product. Concrete handlers implement
 * ProcessRequestAsync, and the sealed ProcessRequestInternalAsync wraps it so that a denied
 * secured task surfaces as HTTP 403 naming the user and the privilege. Initialize hands the base
 * class the database types to scan, the stored-procedure metadata query, the API key lookups and a
 * request logger. LogRequestAsync writes each logged request to the database.
 * HandleUserImpersonation sets the request's user from the key's ImpersonateUser value.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Extensibility.UserDirectories;
using Privobex.IO;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Handlers;
using Privobex.Web.Handlers.Api;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api
{
    internal abstract class BuildMasterApiKeySecuredHandler : Privobex.Web.Handlers.Api.ApiKeySecuredHandler // the library's; this namespace holds an older one (Types.cs)
    {
        protected BuildMasterApiKeySecuredHandler()
        {
        }

        /// <summary>
        /// Subclasses put their request logic here; a SecuredTaskDeniedException thrown from it is
        /// turned into a 403 by the wrapper below.
        /// </summary>
        protected abstract Task ProcessRequestAsync(HttpContext context, LoggedResponseStream output, WrappedApiKey apiKey);

        /// <summary>
        /// Sealed, so no subclass can override it and skip the translation of denied privileges
        /// into 403 responses.
        /// </summary>
        protected sealed override async Task ProcessRequestInternalAsync(HttpContext context, LoggedResponseStream output, WrappedApiKey apiKey)
        {
            try
            {
                await this.ProcessRequestAsync(context, output, apiKey);
            }
            catch (SecuredTaskDeniedException ex)
            {
                // The original exception is kept as the inner exception, and its UserName and
                // SecuredTaskName build the message.
                throw new HttpException((int)HttpStatusCode.Forbidden, "User " + ex.UserName + " does not have the " + ex.SecuredTaskName + " privilege for this scope.", ex);
            }
        }

        public static void Initialize()
        {
            Initialize(
                databaseTypeToScanForStoredProcedures: typeof(Privobex.BuildMaster.Data.DB.Outputs),
                databaseTypeToScanForExecutionPermissions: typeof(Privobex.BuildMaster.Data.DB), // the row types (Data.Tables) are a namespace here
                getStoredProcsFunc: () => new DbContext().GetStoredProcInfo(),
                getApiKeysFunc: Privobex.BuildMaster.Data.DB.ApiKeys_GetApiKeys,
                getApiKeyFunc: Privobex.BuildMaster.Data.DB.ApiKeys_GetApiKeyByName,
                logRequestFunc: LogRequestAsync
            );
        }

        /// <summary>
        /// When the key names a user to impersonate, that user becomes both the request principal
        /// and the web user context, and an unknown name gives 403. With no name set, only the web
        /// user context changes, to the directory's API key user, and context.User stays as it was.
        /// </summary>
        public static void HandleUserImpersonation(HttpContext context, ApiKey apiKey)
        {
            if (!string.IsNullOrEmpty(apiKey.ImpersonateUser))
            {
                var user = WebSecurity.GetUser(apiKey.ImpersonateUser);
                if (user == null)
                    throw new HttpException((int)HttpStatusCode.Forbidden, "The specified API key impersonates a user that was not found.");

                // The principal gets an empty role array, so role checks against context.User find
                // no roles.
                context.User = new GenericPrincipal(new GenericIdentity(user.Name), new string[0]);
                WebUserContext.SetUser(user);
            }
            else
            {
                WebUserContext.SetUser(UserDirectory.ApiKeyUser);
            }
        }
        /// <summary>
        /// Copies each captured request field to the logging procedure's parameters and passes the
        /// request date as its UTC DateTime.
        /// </summary>
        private static Task LogRequestAsync(LogRequestInput data)
        {
            return new Context(false).ApiKeys_LogRequestAsync(
                ApiKey_Text: data.ApiKey,
                Request_Date: data.RequestDate.UtcDateTime,
                Request_Url: data.RequestUrl,
                Request_Method: data.RequestMethod,
                Request_Ip_Address: data.RequestIpAddress,
                Response_StatusCode: data.ResponseStatusCode,
                Request_Body: data.RequestBody,
                Response_Body: data.ResponseBody
            );
        }

        /// <summary>
        /// A private subclass that exposes the context's Execute for the metadata query.
        /// </summary>
        private sealed class DbContext : BuildMasterDatabaseContext
        {
            public DbContext()
                : base(false)
            {
            }

            public IEnumerable<StoredProcInfo> GetStoredProcInfo()
            {
                // Runs the named procedure and maps each returned row to a StoredProcInfo.
                return Privobex.Data.StrongDataReader.Read<StoredProcInfo>(this.Execute("__BuildMaster_GetStoredProcInfo"));
            }
        }
    }
}
