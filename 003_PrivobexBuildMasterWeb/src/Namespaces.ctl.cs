// Namespaces that the web controls and gadgets import but that hold none of the types they use in
// this build: the declarations let those using directives resolve.
namespace Privobex.BuildMaster.Web.Controls.Promotions { }
namespace Privobex.Web.Controls.Syndication { }
namespace Privobex.Web.Effects { }
namespace Privobex.Web.Plugins { }
namespace Privobex.Web.Controls.Admin { }
namespace Privobex.BuildMaster.Web.Controls.Extensions.Notifiers { }
namespace Privobex.BuildMaster.Extensibility.Notifiers.Triggers { }
