/*
 * Routes requests under /api/hooks/ to a stored webhook by name, and lets that webhook's
 * deserialized configuration handle the request.
 */
using System;
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Webhooks;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.IO;
using Privobex.Serialization;
using Privobex.Web.PageFree;
using Privobex.Web.Handlers.Api;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api.Hooks
{
    [RegexUrl("/api/hooks/", ".+")]
    internal sealed class WebhookHandler : StandardApiHandler
    {
        protected override async Task ProcessRequestInternalAsync(HttpContext context)
        {
            // The rest of the path is URL-decoded, so /api/hooks/my%20hook looks up "my hook".
            var hookName = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.Substring("/api/hooks/".Length));

            var hook = await new Data.DB.Context(false).Webhooks_GetWebhookAsync(null, hookName);
            // A null application flag does not block the hook; only an explicit false does, along
            // with a missing or inactive hook.
            if (hook == null || !hook.Active_Indicator || hook.Application_Active_Indicator == false)
                throw new HttpException(404, "Webhook " + hookName + " not found.");

            var serializedWebhook = (Webhook)Persistence.DeserializeFromPersistedObjectXml(hook.Webhook_Configuration);

            await serializedWebhook.ProcessRequestAsync(context, hook);
        }
    }
}
