// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.IO;
using System.Web.UI.WebControls;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// An &lt;input type="file"&gt; (System.Web's FileUpload, which makes its form post multipart) that gives the
    /// posted file as a stream.
    /// </summary>
    public class SimpleFileUpload : FileUpload
    {
        /// <summary>The posted file's content; null when no file was posted.</summary>
        public Stream UploadedFile => this.HasFile ? this.PostedFile.InputStream : null;
    }
}
