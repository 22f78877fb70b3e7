namespace Privobex.BuildMaster.Extensibility.Variables;

/// <summary>
/// Names the control that edits a variable type's value in place of the generic text box.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public sealed class CustomSetterAttribute : Attribute
{
    public CustomSetterAttribute(Type controlType)
    {
        this.ControlType = controlType ?? throw new ArgumentNullException(nameof(controlType));
    }

    /// <summary>
    /// The setter control's type (a variable setter user control).
    /// </summary>
    public Type ControlType { get; }
}
