// Replacement for the maker's core library: only the members this product calls.
namespace Privobex;

/// <summary>A value made on first use and made again once it is older than the expiry, or after Invalidate.</summary>
public sealed class LazyCached<T>
{
    private readonly Func<T> factory;
    private readonly TimeSpan? expiry;
    private readonly object sync = new();
    private Holder holder;
    private int generation;

    public LazyCached(Func<T> factory) : this(factory, null)
    {
    }

    public LazyCached(Func<T> factory, TimeSpan? expiry)
    {
        this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
        this.expiry = expiry;
    }

    public T Value
    {
        get
        {
            var h = Volatile.Read(ref this.holder);
            if (h != null && !this.IsExpired(h))
                return h.Value;

            lock (this.sync)
            {
                h = this.holder;
                if (h == null || this.IsExpired(h))
                {
                    // A value made while Invalidate was called is this read's answer, but is not kept.
                    var made = Volatile.Read(ref this.generation);
                    h = new Holder(this.factory(), DateTime.UtcNow);
                    if (made == Volatile.Read(ref this.generation))
                        Volatile.Write(ref this.holder, h);
                }
                return h.Value;
            }
        }
    }

    public bool IsValueCreated
    {
        get
        {
            var h = Volatile.Read(ref this.holder);
            return h != null && !this.IsExpired(h);
        }
    }

    /// <summary>Drops the value; the next read makes it again.</summary>
    public void Invalidate()
    {
        Interlocked.Increment(ref this.generation);
        Volatile.Write(ref this.holder, null);
    }

    private bool IsExpired(Holder h) => this.expiry.HasValue && DateTime.UtcNow - h.Created >= this.expiry.Value;

    private sealed class Holder(T value, DateTime created)
    {
        public T Value { get; } = value;
        public DateTime Created { get; } = created;
    }
}
