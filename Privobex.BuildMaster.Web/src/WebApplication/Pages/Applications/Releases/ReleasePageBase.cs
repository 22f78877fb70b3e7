/*
 * Base class for release pages that binds ReleaseNumber from the query string and exposes the
 * release and its configuration files through lazy database lookups keyed by application id and
 * release number.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using System;
using System.Collections.Generic;
using System.Web;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases
{
    internal abstract class ReleasePageBase : ApplicationPageBase
    {
        private Lazy<Releases_Slim> release;
        private Lazy<IList<ReleaseConfigurationFiles>> releaseConfigurationFiles;

        /// <summary>
        /// The lookups run on first access of Release or ReleaseConfigurationFiles, so they use the
        /// ApplicationId and ReleaseNumber values current then, not those at construction.
        /// </summary>
        protected ReleasePageBase()
        {
            this.release = new Lazy<Releases_Slim>(() => DB.Releases_GetReleaseSlim(this.ApplicationId, this.ReleaseNumber));
            this.releaseConfigurationFiles = new Lazy<IList<ReleaseConfigurationFiles>>(() => DB.Releases_GetRelease(this.ApplicationId, this.ReleaseNumber).ReleaseConfigurationFiles);
        }

        [Privobex.Web.HttpArgs.QueryStringArgument]
        public string ReleaseNumber { get; set; }

        public Releases_Slim Release => this.release.Value;
        public IList<ReleaseConfigurationFiles> ReleaseConfigurationFiles => this.releaseConfigurationFiles.Value;
    }
}
