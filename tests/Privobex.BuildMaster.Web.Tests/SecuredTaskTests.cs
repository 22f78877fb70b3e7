using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Xunit;

namespace Privobex.BuildMaster.Web.Tests
{
    /// <summary>
    /// The web pages' task names (SecuredTask) checked as the tasks of the same Task_Id, the way the
    /// request pipeline checks a page's [SecuredTaskRequired], by the program's task checker against
    /// the schema's privileges (BUILDMASTER_POSTGRES_CONNECTION_STRING, set by tests/run).
    /// </summary>
    public class SecuredTaskTests
    {
        [Fact]
        public void Admin_MayPerformTheWebPagesTasks_ThoseOfTheirOwnAndThoseBothNamesShare()
        {
            var admin = BuiltInDirectory.GetUser("Admin");
            var checker = new TaskChecker();

            Assert.True(checker.CanPerformTask(admin, (BuildMasterSecuredTask)SecuredTask.Admin_ConfigureServer));
            Assert.True(checker.CanPerformTask(admin, (BuildMasterSecuredTask)SecuredTask.ManageServers));
        }

        [Fact]
        public void UserWithNoPrivilege_IsDeniedAWebPageTask()
        {
            var stranger = new BuiltInDirectory.BuiltInUser("stranger", "Stranger", null);

            Assert.False(new TaskChecker().CanPerformTask(stranger, (BuildMasterSecuredTask)SecuredTask.Admin_ConfigureServer));
        }
    }
}
