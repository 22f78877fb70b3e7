// Namespaces that the application pages (plans, workflows, change controls and scripts, databases,
// issue tracking, script assets) import but that hold none of the types they use in this build: the
// declarations let those using directives resolve.
namespace Privobex.Annotations { }
namespace Privobex.UserDirectories { }
namespace Privobex.BuildMaster.Extensibility.Actions.Configuration { }
namespace Privobex.BuildMaster.Extensibility.Actions.Database { }
namespace Privobex.BuildMaster.Extensibility.Actions.Scripting { }
namespace Privobex.BuildMaster.Extensibility.DatabaseConnections { }
namespace Privobex.BuildMaster.Extensibility.Scripting { }
namespace Privobex.BuildMaster.Web.ActionTemplates { }
namespace Privobex.BuildMaster.Web.Controls.Html { }
namespace Privobex.BuildMaster.Web.Controls.LegacyPlan { }
namespace Privobex.BuildMaster.Web.Controls.PageTemplates { }
namespace Privobex.BuildMaster.Web.PageComponents { }
namespace Privobex.BuildMaster.Web.PageFree { }
namespace Privobex.BuildMaster.Web.Resources { }
namespace Privobex.BuildMaster.Web.WebApplication.Administration { }
namespace Privobex.BuildMaster.Web.WebApplication.Applications.Plans { }
namespace Privobex.BuildMaster.Web.WebApplication.Controls.Applications { }
namespace Privobex.BuildMaster.Web.WebApplication.Controls.DeploymentPlans { }
namespace Privobex.BuildMaster.Web.WebApplication.Controls.Extensions { }
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Workflows { }
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Help { }
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans.Legacy { }
namespace Privobex.Web.Controls.DataEntryControls { }
namespace Privobex.Web.Controls.SimpleLists { }
namespace Privobex.Web.Modifiers { }
namespace Privobex.Web.PageState { }
