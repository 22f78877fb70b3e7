// Replacement for the maker's core library: only the members this product calls.
namespace Privobex;

/// <summary>A value made once, either synchronously (Value) or asynchronously (ValueAsync); whichever runs first is shared.</summary>
public sealed class LazyAsync<T>
{
    private readonly Func<T> syncFactory;
    private readonly Func<Task<T>> asyncFactory;
    private readonly object sync = new();
    private Task<T> task;

    public LazyAsync(Func<T> syncFactory, Func<Task<T>> asyncFactory)
    {
        this.syncFactory = syncFactory ?? throw new ArgumentNullException(nameof(syncFactory));
        this.asyncFactory = asyncFactory ?? throw new ArgumentNullException(nameof(asyncFactory));
    }

    public LazyAsync(Func<Task<T>> asyncFactory)
    {
        this.asyncFactory = asyncFactory ?? throw new ArgumentNullException(nameof(asyncFactory));
        this.syncFactory = () => asyncFactory().GetAwaiter().GetResult();
    }

    public bool IsValueCreated => this.task?.Status == TaskStatus.RanToCompletion;

    public T Value
    {
        get
        {
            Task<T> t;
            lock (this.sync)
            {
                if (this.task == null)
                {
                    var tcs = new TaskCompletionSource<T>();
                    this.task = tcs.Task;
                    try
                    {
                        tcs.SetResult(this.syncFactory());
                    }
                    catch (Exception ex)
                    {
                        this.task = null;
                        tcs.SetException(ex);
                        throw;
                    }
                }
                t = this.task;
            }
            return t.GetAwaiter().GetResult();
        }
    }

    public Task<T> ValueAsync
    {
        get
        {
            lock (this.sync)
            {
                this.task ??= this.asyncFactory();
                return this.task;
            }
        }
    }

    public Task<T> GetValueAsync() => this.ValueAsync;
}
