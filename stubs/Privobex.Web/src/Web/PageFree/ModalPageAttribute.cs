// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.PageFree
{
    /// <summary>Marks a page shown in a modal dialog, with the dialog's size.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class ModalPageAttribute : Attribute
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int MinimumWidth { get; set; }
        public int MinimumHeight { get; set; }
    }
}
