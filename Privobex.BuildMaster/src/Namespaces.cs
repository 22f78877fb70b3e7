// Namespaces that files of this part import but that hold none of the types they use in this
// build: the declarations let those using directives resolve.
namespace Privobex.BuildMaster.Deployment { }
namespace Privobex.BuildMaster.Extensibility.BuildImporters { }
namespace Privobex.BuildMaster.Extensibility.Configurers { }
namespace Privobex.BuildMaster.Extensibility.DatabaseConnections { }
namespace Privobex.BuildMaster.Model { }
namespace Privobex.BuildMaster.Security { }
namespace Privobex.BuildMaster.Deployment.Planning { }
namespace Privobex.UI { }
