using Privobex.BuildMaster.Web.Configuration;
using Privobex.BuildMaster.Web.Controls.UserSettings;
using Privobex.BuildMaster.Web.Handlers;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ExtJs;

namespace Privobex.BuildMaster.Web.Controls
{
}
