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

    [Fact]
    public async Task LoggingAcquisitionsHoldsOffAcquiresUntilItEnds()
    {
        var manager = ServerAcquisitionManager.Instance;
        await manager.AcquireServerAsync(NewRole(), Execution.Of(-73));
        var acquires = new List<Task>();
        // Each logged line lets another execution try to take a server meanwhile.
        var log = new EachLine(() =>
        {
            var role = NewRole();
            var acquire = Task.Run(() => manager.AcquireServerAsync(role, Execution.Of(-74)));
            acquires.Add(acquire);
            acquire.Wait(200);
        });

        manager.LogAcquisitions(log);

        await Task.WhenAll(acquires);
        manager.ReleaseAllForExecution(-73);
        manager.ReleaseAllForExecution(-74);
    }

    private sealed class EachLine(Action logged) : Privobex.Diagnostics.ILogger
    {
        public event EventHandler<Privobex.Diagnostics.LogMessageEventArgs> MessageLogged { add { } remove { } }
        public void Log(Privobex.Diagnostics.MessageLevel logLevel, string message) => logged();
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
