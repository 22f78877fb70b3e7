// Namespaces that the administration pages import but that hold none of the types they use in this
// build: the declarations let those using directives resolve.
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Builder { }
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Users.Notifiers { }
namespace Privobex.Web.RequestState { }
namespace Privobex.Web.Context { }
namespace Privobex.Web.Controls.Tables { }
namespace Privobex.Licensing.Org { }
namespace Privobex.Licensing.V2 { }
namespace Privobex.BuildMaster.Web.Configuration { }
namespace Privobex.BuildMaster.Web.WebApplication.Controls.DeploymentPlans { }
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Common { }
namespace Privobex.BuildMaster.Extensibility.Scripting { }
namespace Privobex.BuildMaster.Web.Rendering { }
namespace Privobex.BuildMaster.Web.ScriptTemplates { }
namespace Privobex.BuildMaster.Web.WebApplication.Extensions { }
