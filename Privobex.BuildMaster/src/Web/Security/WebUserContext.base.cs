using System.Collections.Generic;
using System.Linq;
using Privobex.Extensibility.UserDirectories;

namespace Privobex.BuildMaster.Web.Security;

// The older pages reach the signed-in user through WebUserContext.Current.
public static partial class WebUserContext
{
    /// <summary>The signed-in user of this request, as the older pages ask about it.</summary>
    public static CurrentUserContext Current { get; } = new CurrentUserContext();

    public sealed class CurrentUserContext
    {
        internal CurrentUserContext()
        {
        }

        public CurrentUserInfo UserInfo => new CurrentUserInfo(WebUserContext.UserInfo);

        /// <summary>The task in the environment given (or any when null), outside any one application.</summary>
        public bool IsAuthorizedForTask(SecuredTask task, int? environmentId = null) => CanPerformTask(task, environmentId: environmentId);
        public bool IsAuthorizedForTask(SecuredTask task, int? applicationId, int? environmentId) => CanPerformTask(task, applicationId: applicationId, environmentId: environmentId);
        public bool IsAuthorizedForTaskInApp(SecuredTask task, int? applicationId) => CanPerformTask(task, applicationId: applicationId);
        public bool IsAuthorizedForAnyTask(int? environmentId, IEnumerable<SecuredTask> tasks) => tasks != null && tasks.Any(t => CanPerformTask(t, environmentId: environmentId));
    }

    /// <summary>The user's name and the names of the groups the user directory put the user in.</summary>
    public sealed class CurrentUserInfo
    {
        private readonly IUserDirectoryUser user;

        internal CurrentUserInfo(IUserDirectoryUser user) => this.user = user;

        public string UserName => this.user?.Name;
        public IEnumerable<string> Groups => (this.user as BasicUserInfo)?.Groups ?? Enumerable.Empty<string>();
    }
}
