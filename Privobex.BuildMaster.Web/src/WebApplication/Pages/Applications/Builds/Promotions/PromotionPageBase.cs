/*
 * Base for promotion pages: a build page scoped by an environment taken from a required
 * query-string argument.
 */
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.HttpArgs;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds.Promotions
{
    internal abstract class PromotionPageBase : BuildPageBase, IScopedByEnvironment
    {
        protected PromotionPageBase()
        {
        }

        [QueryStringArgument]
        public int? EnvironmentId { get; set; }
    }
}
