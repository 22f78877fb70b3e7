/*
 * Base for webhook kinds: each subclass handles an HTTP request together with its stored webhook
 * data, and all of them share a required secret token that is persisted encrypted.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Documentation;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.BuildMaster.Webhooks
{
    [Serializable]
    [SlimSerializable]
    public abstract class Webhook
    {
        [Persistent(Encrypted = true)]
        [DisplayName("Secret token")]
        [Required]
        public string SecretToken { get; set; }

        public abstract Task ProcessRequestAsync(AhHttpContext context, Webhooks_Extended webhookData);

        public virtual RichDescription GetDescription()
        {
            // Builds "Webhook (Name)" from the concrete type's DisplayName attribute, or from the
            // bare type name when that attribute is absent.
            return new RichDescription("Webhook (", this.GetType().GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? this.GetType().Name, ")");
        }
    }
}
