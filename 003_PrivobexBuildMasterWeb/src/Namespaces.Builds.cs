// Namespaces that the older application pages (builds, releases, change controls and scripts,
// configuration files, executions) import but that hold none of the types they use in this build:
// the declarations let those using directives resolve.
namespace Privobex.BuildMaster.Extensibility.Resourcing { }
namespace Privobex.BuildMaster.Web.Controls.Instances { }
namespace Privobex.Linq { }
namespace Privobex.BuildMaster.Web.Controls.Releases { }
namespace Privobex.BuildMaster.Web.WebApplication.Controls.Builds { }
namespace Privobex.Reflection { }
namespace Privobex.Web.Configuration { }
namespace Privobex.Collections { }
namespace Privobex.BuildMaster.Extensibility.Controls { }
namespace Privobex.BuildMaster.Web.Controls.SourceControl { }
namespace Privobex.BuildMaster.Web.Controls.Typeahead { }
namespace Privobex.Web.Controls.SimpleViews { }
namespace Privobex.Web.PageStates { }
namespace Privobex.BuildMaster.Extensibility.Storages { }
namespace Privobex.Web.Handling { }
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Approvals { }
namespace Privobex.Xml { }
namespace Privobex.Web.Controls.SimpleControls { }
namespace Privobex.Web.Controls.Extended { }
namespace Privobex.BuildMaster.Web.Controls.Builds { }
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeControls { }
