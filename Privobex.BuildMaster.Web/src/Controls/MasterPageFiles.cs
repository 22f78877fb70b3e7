/*
 * Holds the application-relative paths of the master page files that pages can use, with Admin
 * mapped to Blank.master.
 */
namespace Privobex.BuildMaster.Web.Controls
{
    internal static class MasterPageFiles
    {
        public const string Application = "~/Resources/MasterPages/Application.master";
        public const string Modal = "~/Resources/MasterPages/Modal.master";
        public const string Popup = "~/Resources/MasterPages/Popup.master";
        public const string Admin = "~/Resources/MasterPages/Blank.master";
    }
}
