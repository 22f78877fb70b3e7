/*
 * Gets an extension editor for a webhook type through the inherited GetEditorInternal, typed as
 * WebhookEditor.
 */
using System;

namespace Privobex.BuildMaster.Webhooks
{
    public class WebhookEditor : Privobex.Web.Editors.ExtensionEditor
    {
        public static Privobex.Web.Editors.ExtensionEditor GetEditor(Type type)
        {
            return GetEditorInternal<WebhookEditor>(type);
        }
    }
}
