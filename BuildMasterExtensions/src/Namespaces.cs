// Namespaces that files of this part import but that hold none of the types they use in this
// build: the declarations let those using directives resolve.
namespace Privobex.BuildMaster.Extensibility.DatabaseConnections { }
namespace Privobex.BuildMaster.Web.Controls { }
namespace Privobex.BuildMaster.Web.Controls.Plugins { }
namespace Privobex.BuildMaster.Agents { }
