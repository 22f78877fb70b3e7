using System.Reflection;
using System.Threading.Tasks;

namespace Privobex.Agents;

/// <summary>
/// Runs a static or instance method where the agent is: the method and its arguments travel to the agent
/// and its return value comes back.
/// </summary>
public interface IRemoteMethodExecuter
{
    Task<object> InvokeMethodAsync(MethodBase method, object instance, object[] parameters);
}

public static class RemoteMethodExecuter
{
    public static async Task<T> InvokeFuncAsync<T>(this IRemoteMethodExecuter executer, Func<T> func) => (T)await executer.InvokeMethodAsync(func.Method, func.Target, []).ConfigureAwait(false);
    public static Task InvokeActionAsync(this IRemoteMethodExecuter executer, Action action) => executer.InvokeMethodAsync(action.Method, action.Target, []);
    public static T InvokeFunc<T>(this IRemoteMethodExecuter executer, Func<T> func) => executer.InvokeFuncAsync(func).GetAwaiter().GetResult();
    public static TResult InvokeFunc<T, TResult>(this IRemoteMethodExecuter executer, Func<T, TResult> func, T arg) => (TResult)executer.InvokeMethodAsync(func.Method, func.Target, [arg]).GetAwaiter().GetResult();
    public static TResult InvokeFunc<T1, T2, T3, TResult>(this IRemoteMethodExecuter executer, Func<T1, T2, T3, TResult> func, T1 arg1, T2 arg2, T3 arg3) => (TResult)executer.InvokeMethodAsync(func.Method, func.Target, [arg1, arg2, arg3]).GetAwaiter().GetResult();
    public static void InvokeAction<T>(this IRemoteMethodExecuter executer, Action<T> action, T arg) => executer.InvokeMethodAsync(action.Method, action.Target, [arg]).GetAwaiter().GetResult();
}
