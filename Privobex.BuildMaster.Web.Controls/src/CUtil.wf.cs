namespace Privobex.BuildMaster.Web.Controls
{
    using System.Web.UI;

    partial class CUtil
    {
        /// <summary>
        /// The jQuery plug-ins the older pages ask for by flag; each flag set includes its scripts in the
        /// page of <paramref name="control"/>.
        /// </summary>
        public static JQueryIncludes GetJQuery(Control control) => new JQueryIncludes(control);
    }
}
