// Namespaces that files of this part import but that hold none of the types they use in this
// build: the declarations let those using directives resolve.
namespace Privobex.BuildMaster.Extensibility.CustomTypes.DB { }
namespace Privobex.BuildMaster.Extensibility.UserDirectories { }
namespace Privobex.BuildMaster.Security { }
