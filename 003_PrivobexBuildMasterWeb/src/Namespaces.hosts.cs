// Namespaces that files of this part import but that hold none of the types they use in this
// build: the declarations let those using directives resolve.
namespace Privobex.BuildMaster.Web.Code { }
namespace Privobex.BuildMaster.Web.Routing { }
namespace Privobex.BuildMaster.Web.Controls.HtmlControls { }
namespace Privobex.BuildMaster.Extensibility.DataStores { }
namespace Privobex.BuildMaster.ListPickers { }
namespace Privobex.BuildMaster.Extensibility.Notifiers.Triggers { }
namespace Privobex.BuildMaster.Web.WebApplication.Applications.Applications { }
