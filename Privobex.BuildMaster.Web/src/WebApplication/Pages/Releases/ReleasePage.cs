/*
 * Base class for pages tied to one release via the required ReleaseId argument. It loads the
 * ReleaseModel lazily and exposes the release's application for application-scoped security
 * checks.
 */
using System;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.HttpArgs;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Releases
{
    internal abstract class ReleasePage : BuildMasterSimplePage, ISecuredByApplication
    {
        private readonly Lazy<ReleaseModel> releaseModel;

        protected ReleasePage()
        {
            // Lazy defers loading until first use, after ReleaseId has been bound from the query
            // string.
            this.releaseModel = new Lazy<ReleaseModel>(
                () => new ReleaseModel(this.ReleaseId, null)
            );
        }

        [QueryStringArgument]
        public int ReleaseId { get; set; }

        protected ReleaseModel ReleaseModel => this.releaseModel.Value;
        int? ISecuredByApplication.ApplicationId => this.releaseModel.Value.Release.Application_Id;
    }
}
