/*
 * Extension editor for event listeners that hides the no-properties message; GetEditor returns one
 * for a given type.
 */
using Privobex.Web.Editors;

namespace Privobex.BuildMaster.Extensibility.EventListeners;

public class EventListenerEditor:ExtensionEditor
{
    public EventListenerEditor()
    {
        this.HideNoPropertiesMessage = true;
    }

    public static ExtensionEditor GetEditor(Type type)
    {
        return ExtensionEditor.GetEditorInternal<EventListenerEditor>(type);
    }
}
