/*
 * Gives a configuration-file page its application ID by passing the configurationFileId query
 * string value to a stored procedure and taking the Application_Id of the first returned row. The
 * lookup is deferred and cached, so it runs at most once per page instance and only if
 * ApplicationId is read.
 */
using System;
using System.Linq;
using System.Web;
using Privobex.BuildMaster.Data;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// Base type for config-file pages that tend toward heretical coding styles.
    /// </summary>
    public abstract class HereticalConfigFilePageBase : HereticalPageBase
    {
        private Lazy<int> applicationId;

        /// <summary>
        /// Default constructor.
        /// </summary>
        protected HereticalConfigFilePageBase()
        {
            // Runs on the first read of ApplicationId, not during construction; First throws if
            // the procedure returns no rows.
            this.applicationId = new Lazy<int>(() => StoredProcs.ConfigurationFiles_GetConfigurationFile(this.ConfigurationFileId, null).Execute().ConfigurationFiles_Extended.First().Application_Id);
        }

        /// <summary>
        /// Returns the internal ID of the application.
        /// </summary>
        public override int ApplicationId
        {
            get { return this.applicationId.Value; }
        }
        /// <summary>
        /// Returns the internal ID of the configuration file.
        /// </summary>
        public int ConfigurationFileId
        {
            get { return this.parseQueryStringId("configurationFileId", true); }
        }
    }
}
