// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls
{
    /// <summary>A simple control that posts a value back under its key.</summary>
    public interface ISimplePostControl : ISimpleControl
    {
        bool IsParticipatingInPost { get; }
        string Key { get; set; }
        /// <summary>Takes the value posted under <see cref="Key"/>.</summary>
        void SetValue(string value);
        /// <summary>Raises the control's events once the whole post has been read and found valid.</summary>
        void ProcessValidPost();
    }
}
