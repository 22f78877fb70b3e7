using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Privobex.BuildMaster.Execution.ServerAcquisitions;
using Privobex.Data;
using Privobex.Extensibility.Operations;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>Acquire-Server and Release-Server of running plans, on the roles of the database tests/run sets up.</summary>
public sealed class ServerAcquisitionTests
{
    private static string NewRole()
    {
        var name = "role-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        DB.ServerRoles_CreateOrUpdateServerRole(name, DB.Servers_CreateOrUpdateServer(name, Active_Indicator: YNIndicator.Yes).ToString());
        return name;
    }

    [Fact]
    public async Task WaiterIsHandedAServerOfTheRoleItWaitsFor()
    {
        var (a, b) = (NewRole(), NewRole());
        var (holder, waiter) = (Execution.Of(-71), Execution.Of(-72));
        var manager = ServerAcquisitionManager.Instance;
        await manager.AcquireServerAsync(a, holder);
        await manager.AcquireServerAsync(b, holder);
        var waiting = manager.AcquireServerAsync(b, waiter);

        manager.ReleaseServer(a, holder);
        manager.ReleaseServer(b, holder);

        Assert.Equal(b, (await waiting).Name);
        manager.ReleaseAllForExecution(-72);
    }

    /// <summary>An execution's context with its id and no cancellation; nothing else of it is read.</summary>
    private sealed class Execution(int id) : RealProxy(typeof(IOperationExecutionContext))
    {
        public static IOperationExecutionContext Of(int id) => (IOperationExecutionContext)new Execution(id).GetTransparentProxy();

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            object value = call.MethodName == "get_ExecutionId" ? id : CancellationToken.None;
            return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
        }
    }
}
