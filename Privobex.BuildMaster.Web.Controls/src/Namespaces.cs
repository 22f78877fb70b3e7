// Namespaces that files of this part import but that hold none of the types they use in this
// build: the declarations let those using directives resolve.
namespace Privobex.BuildMaster.Auditing { }
namespace Privobex.BuildMaster.Extensibility.DatabaseConnections { }
namespace Privobex.BuildMaster.Extensibility.ListVariableSources { }
namespace Privobex.BuildMaster.Extensibility.Resources { }
namespace Privobex.BuildMaster.Security { }
namespace Privobex.BuildMaster.Web.Configuration { }
namespace Privobex.BuildMaster.Web.Controls.Layout { }
namespace Privobex.BuildMaster.Web.Controls.UserSettings { }
namespace Privobex.BuildMaster.Web.Handlers { }
namespace Privobex.BuildMaster.Web.UserDirectories { }
namespace Privobex.Extensibility.Recipes { }
namespace Privobex.Web.Controls.ExtJs { }
