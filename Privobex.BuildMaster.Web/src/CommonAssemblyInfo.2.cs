using System.Reflection;

[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Privobex")]
[assembly: AssemblyVersion("6.0.10.9")]
