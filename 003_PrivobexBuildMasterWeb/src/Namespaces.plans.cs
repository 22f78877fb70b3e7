// Namespaces that the plan and workflow files of this part import but that hold none of the types they use in this
// build.
namespace Privobex.BuildMaster.Extensibility.Extensions { }
namespace Privobex.Reflection { }
namespace Privobex.Applications { }
namespace Privobex.BuildMaster.Data.Entities { }
namespace Privobex.BuildMaster.Web.Services { }
namespace Privobex.BuildMaster.Data.Filters { }
namespace Privobex.BuildMaster.Extensibility.ProcessRunners { }
namespace Privobex.BuildMaster.Extensibility.Actions.BuildMaster { }
namespace Privobex.Web.Controls.ExactElements { }
