/*
 * Emits a script that, once the page is ready, calls a jQuery method on the element found by the
 * target's ID, with the constructor arguments written as JSON literals, and declares jQuery as its
 * client resource.
 */
using System;
using System.Collections.Generic;
using Privobex.Web.ClientResources;
using Newtonsoft.Json;

namespace Privobex.Web.Controls
{
    [Privobex.UndisclosedAttribute]
    public sealed class JQueryInvocation : ISimpleControl, ISimpleClientResourceConsumer
    {
        private readonly IMandatoryClientIdPolicyContainer target;
        private readonly string methodName;
        private readonly object[] arguments;

        public JQueryInvocation(IMandatoryClientIdPolicyContainer target, string methodName, params object[] arguments)
        {
            if (target == null)
                throw new ArgumentNullException("target");
            if (methodName == null)
                throw new ArgumentNullException("methodName");

            // Element targets are forced to carry an ID, since the script selects them with '#'
            // plus that ID.
            if (target is Element te)
                te.IsIdRequired = true;

            this.target = target;
            this.methodName = methodName;
            this.arguments = arguments;
        }

        void ISimpleControl.WriteHtml(SlimHtmlTextWriter writer)
        {
            writer.WriteStartTag("script");
            writer.WriteAttribute("type", "text/javascript");

            writer.Write("$(function(){$('#");
            writer.Write(this.target.ID);
            writer.Write("').");
            writer.Write(this.methodName);
            writer.Write('(');
            if (this.arguments != null)
            {
                for (int i = 0; i < this.arguments.Length; i++)
                {
                    if (i > 0)
                        writer.Write(",");

                    var arg = this.arguments[i];
                    // EscapeHtml escapes characters such as < and > so a string argument
                    // containing </script> cannot end the tag early; for example method "addClass"
                    // with ("x", 3) yields .addClass("x",3).
                    writer.Write(JsonConvert.SerializeObject(arg, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml }));
                }
            }
            writer.WriteLine(");});");

            writer.WriteEndTag();
        }

        IEnumerable<ClientResource> ISimpleClientResourceConsumer.GetClientResources()
        {
            yield return PrivobexLibCR.jquery;
        }
    }
}
