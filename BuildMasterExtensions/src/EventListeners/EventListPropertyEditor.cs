/*
 * Edits a string-collection property as tags in a TagTextBox whose suggestions are the codes of
 * the events that BuildMasterEvent.GetBuildMasterEvents returns. BindToControl loads the
 * property's values into the control, and WriteToInstance writes the chosen tags back as a string
 * array.
 */
using System.Reflection;
using Privobex.BuildMaster.Events;
using Privobex.Web.Controls;
using Privobex.Web.Editors.PropertyEditors;

namespace Privobex.BuildMaster.Extensibility.EventListeners;

internal sealed class EventListPropertyEditor(PropertyInfo property)
    : PropertyEditor(property)
{
    protected override ISimplePostControl CreateEditorControl() => new TagTextBox(BuildMasterEvent.GetBuildMasterEvents().Select(e => e.EventCode));
    private new TagTextBox EditorControl => (TagTextBox)base.EditorControl;

    protected override void BindToControl(object instance)
    {
        this.EditorControl.SelectedTags.Clear();
        // A null value, or one that is not an IEnumerable<string>, leaves the tag list empty
        // instead of failing.
        this.EditorControl.SelectedTags.AddRange(this.Property.GetValue(instance) as IEnumerable<string> ?? []);
    }
    /// <summary>
    /// Tags "A" and "B" give the raw value "A,B".
    /// </summary>
    protected override string GetRawValue() => string.Join(",", this.EditorControl.SelectedTags);
    protected override void WriteToInstance(object instance) => this.Property.SetValue(instance, this.EditorControl.SelectedTags.ToArray());
}
