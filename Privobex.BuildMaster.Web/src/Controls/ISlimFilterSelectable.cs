namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// Describes an item that can be shown in a SlimFilter.
    /// </summary>
    public interface ISlimFilterSelectable
    {
        /// <summary>
        /// The filter this item belongs to.
        /// </summary>
        SlimFilter ParentFilter { get; }
        /// <summary>
        /// The item currently chosen in the filter. It can be set.
        /// </summary>
        SlimFilterSelectedItem SelectedItem { get; set; }
    }
}
