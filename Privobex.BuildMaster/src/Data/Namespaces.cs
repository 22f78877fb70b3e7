// Namespaces the data files import but that hold no type of their own in this build: the
// declarations let those using directives resolve.
namespace BlackBox { }
namespace Privobex.BuildMaster.Data.Models { }
namespace Privobex.BuildMaster.Data.Pipelines { }
