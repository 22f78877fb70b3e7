using System.Linq;
using Privobex.BuildMaster.Data;

namespace Privobex.BuildMaster.Extensibility.Gadgets
{
    /// <summary>What a gadget is drawn for: an application (and its group), a release of it, a build of that release.</summary>
    public sealed partial class GadgetContext
    {
        private int? applicationGroupId;
        private bool applicationGroupRead;

        public GadgetContext(int? applicationId, string releaseNumber = null, string buildNumber = null)
        {
            this.ApplicationId = applicationId;
            this.ReleaseNumber = releaseNumber;
            this.BuildNumber = buildNumber;
        }

        public int? ApplicationId { get; }
        public string ReleaseNumber { get; }
        public string BuildNumber { get; }

        /// <summary>The application's group (read from the application once), or the one set for a group dashboard.</summary>
        public int? ApplicationGroupId
        {
            get
            {
                if (!this.applicationGroupRead)
                {
                    this.applicationGroupRead = true;
                    if (this.ApplicationId != null)
                        this.applicationGroupId = DB.Applications_GetApplication(this.ApplicationId.Value)?.ApplicationGroup_Id;
                }

                return this.applicationGroupId;
            }
            set
            {
                this.applicationGroupId = value;
                this.applicationGroupRead = true;
            }
        }
    }
}
