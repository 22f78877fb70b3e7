// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Icons;

/// <summary>The icons of the maker's icon sets that the product shows.</summary>
public static class PrivobexLibIcons
{
    public static class F3Silk
    {
        public static Icon Application_cascade { get; } = new("f3silk", "application_cascade");
        public static Icon Application_home { get; } = new("f3silk", "application_home");
        public static Icon Book_open { get; } = new("f3silk", "book_open");
        public static Icon Brick { get; } = new("f3silk", "brick");
        public static Icon Bug { get; } = new("f3silk", "bug");
        public static Icon Clock_edit { get; } = new("f3silk", "clock_edit");
        public static Icon Cog { get; } = new("f3silk", "cog");
        public static Icon Connect { get; } = new("f3silk", "connect");
        public static Icon Delete { get; } = new("f3silk", "delete");
        public static Icon Door_in { get; } = new("f3silk", "door_in");
        public static Icon Email_link { get; } = new("f3silk", "email_link");
        public static Icon Error { get; } = new("f3silk", "error");
        public static Icon Exclamation { get; } = new("f3silk", "exclamation");
        public static Icon Eye { get; } = new("f3silk", "eye");
        public static Icon Help { get; } = new("f3silk", "help");
        public static Icon Key { get; } = new("f3silk", "key");
        public static Icon Lock { get; } = new("f3silk", "lock");
        public static Icon Package_go { get; } = new("f3silk", "package_go");
        public static Icon Plugin { get; } = new("f3silk", "plugin");
        public static Icon Report_magnify { get; } = new("f3silk", "report_magnify");
        public static Icon Script_code { get; } = new("f3silk", "script_code");
        public static Icon Server_connect { get; } = new("f3silk", "server_connect");
        public static Icon Text_superscript { get; } = new("f3silk", "text_superscript");
        public static Icon Vcard { get; } = new("f3silk", "vcard");
        public static Icon Wand { get; } = new("f3silk", "wand");
        public static Icon World_go { get; } = new("f3silk", "world_go");
    }

    public static class Virtuallnk
    {
        public static Icon Connection { get; } = new("virtuallnk", "connection");
        public static Icon Group_Diversity_1 { get; } = new("virtuallnk", "group_diversity_1");
        public static Icon PC_Connect { get; } = new("virtuallnk", "pc_connect");
        public static Icon Toolbox_1 { get; } = new("virtuallnk", "toolbox_1");
        public static Icon Webcam { get; } = new("virtuallnk", "webcam");
        public static Icon Window_Cascade { get; } = new("virtuallnk", "window_cascade");
    }
}
