using System.Reflection;
using System.Web.UI;

[assembly: AssemblyCompany("Privobex, LLC")]
[assembly: AssemblyCopyright("Copyright Â© 2024")]
[assembly: AssemblyProduct("BuildMaster")]
[assembly: AssemblyTrademark("BuildMaster Software")]
[assembly: AssemblyVersion("6.1.28")]
[assembly: AssemblyFileVersion("6.1.28.9")]
[assembly: TagPrefix("bm", "bm")]
