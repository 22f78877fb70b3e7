using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Rafts
{
    /// <summary>
    /// The raft pages await a raft's item versions as one list (the raft now streams them).
    /// </summary>
    internal static class RaftItemVersionsAwaiter
    {
        public static TaskAwaiter<IEnumerable<T>> GetAwaiter<T>(this IAsyncEnumerable<T> source) => ToListAsync(source).GetAwaiter();

        private static async Task<IEnumerable<T>> ToListAsync<T>(IAsyncEnumerable<T> source)
        {
            var list = new List<T>();
            await foreach (var item in source)
                list.Add(item);
            return list;
        }
    }
}
