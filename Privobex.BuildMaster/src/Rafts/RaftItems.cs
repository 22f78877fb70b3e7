/*
 * Static facade over RaftItemSource. Each call opens a fresh source, performs one get, list,
 * delete or write, and disposes it before returning, so no source is shared between calls.
 * Single-item operations construct the source with true, and list operations construct it with
 * false. Loaded results are detached while the source is still open. Overloads that take a type,
 * application and app-relative id build a RaftItemId with RaftItemId.Parse and forward to the
 * id-based overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Extensibility.RaftRepositories;

namespace Privobex.BuildMaster.Rafts
{
    public static class RaftItems
    {
        public static RaftItemLoadResults GetItem(RaftItemId itemId, string version = null)
        {
            // Detach runs inside the using block, before the source is disposed. The version is
            // passed through unchanged, including null.
            using (var source = new RaftItemSource(true))
            {
                return source.GetItem(itemId, version).Detach();
            }
        }
        public static RaftItemLoadResults GetItem(RaftItemType itemType, ApplicationId applicationId, string appRelativeId, string version = null) => GetItem(RaftItemId.Parse(itemType, applicationId, appRelativeId), version);

        /// <summary>
        /// The await sits inside the using block, so the source is disposed only after the load
        /// completes and the result is detached.
        /// </summary>
        public static async Task<RaftItemLoadResults> GetItemAsync(RaftItemId itemId, string version = null)
        {
            using (var source = new RaftItemSource(true))
            {
                // ConfigureAwait(false) lets the continuation, including Detach and Dispose, run
                // without returning to the caller's synchronization context.
                return (await source.GetItemAsync(itemId, version).ConfigureAwait(false)).Detach();
            }
        }
        public static Task<RaftItemLoadResults> GetItemAsync(RaftItemType itemType, ApplicationId applicationId, string appRelativeId, string version = null) => GetItemAsync(RaftItemId.Parse(itemType, applicationId, appRelativeId), version);

        /// <summary>
        /// itemType is required and additionalItemTypes may be empty, so the source always receives
        /// at least one type.
        /// </summary>
        public static IReadOnlyList<RaftItemLoadResults> GetItems(ApplicationId applicationId, RaftItemType itemType, params RaftItemType[] additionalItemTypes)
        {
            using (var source = new RaftItemSource(false))
            {
                // Select is lazy, so ToList forces every Detach call before Dispose runs.
                // Returning the bare query would enumerate it only after the source was closed.
                return source.GetItems(applicationId, itemType, additionalItemTypes).Select(i => i.Detach()).ToList();
            }
        }
        public static async Task<IReadOnlyList<RaftItemLoadResults>> GetItemsAsync(ApplicationId applicationId, RaftItemType itemType, params RaftItemType[] additionalItemTypes)
        {
            using (var source = new RaftItemSource(false))
            {
                // Awaiting first and then materializing with ToList keeps every Detach call inside
                // the using block.
                return (await source.GetItemsAsync(applicationId, itemType, additionalItemTypes).ConfigureAwait(false)).Select(i => i.Detach()).ToList();
            }
        }
        /// <summary>
        /// Has the same shape as GetItems but forwards to the source's GetAllItemsForContext, again
        /// opening the source with false.
        /// </summary>
        public static IReadOnlyList<RaftItemLoadResults> GetAllItemsForContext(ApplicationId applicationId, RaftItemType itemType, params RaftItemType[] additionalItemTypes)
        {
            using (var source = new RaftItemSource(false))
            {
                return source.GetAllItemsForContext(applicationId, itemType, additionalItemTypes).Select(i => i.Detach()).ToList();
            }
        }
        public static async Task<IReadOnlyList<RaftItemLoadResults>> GetAllItemsForContextAsync(ApplicationId applicationId, RaftItemType itemType, params RaftItemType[] additionalItemTypes)
        {
            using (var source = new RaftItemSource(false))
            {
                return (await source.GetAllItemsForContextAsync(applicationId, itemType, additionalItemTypes).ConfigureAwait(false)).Select(i => i.Detach()).ToList();
            }
        }

        /// <summary>
        /// Deletes and writes return nothing to detach, so the source is disposed as soon as the
        /// call returns.
        /// </summary>
        public static void DeleteItem(RaftItemId itemId)
        {
            using (var source = new RaftItemSource(true))
            {
                source.DeleteItem(itemId);
            }
        }
        public static void DeleteItem(RaftItemType itemType, ApplicationId applicationId, string appRelativeId) => DeleteItem(RaftItemId.Parse(itemType, applicationId, appRelativeId));

        public static async Task DeleteItemAsync(RaftItemId itemId)
        {
            using (var source = new RaftItemSource(true))
            {
                // The await inside the using keeps the source alive until the delete finishes.
                await source.DeleteItemAsync(itemId).ConfigureAwait(false);
            }
        }
        public static Task DeleteItemAsync(RaftItemType itemType, ApplicationId applicationId, string appRelativeId) => DeleteItemAsync(RaftItemId.Parse(itemType, applicationId, appRelativeId));

        public static void WriteItem(RaftItemId itemId, string content)
        {
            using (var source = new RaftItemSource(true))
            {
                source.WriteItem(itemId, content);
            }
        }
        /// <summary>
        /// The contents argument is forwarded as the content parameter of the id-based overload.
        /// </summary>
        public static void WriteItem(RaftItemType itemType, ApplicationId applicationId, string appRelativeId, string contents) => WriteItem(RaftItemId.Parse(itemType, applicationId, appRelativeId), contents);

        public static async Task WriteItemAsync(RaftItemId itemId, string content)
        {
            using (var source = new RaftItemSource(true))
            {
                // The source is disposed only after the awaited write completes.
                await source.WriteItemAsync(itemId, content).ConfigureAwait(false);
            }
        }
        public static Task WriteItemAsync(RaftItemType itemType, ApplicationId applicationId, string appRelativeId, string contents) => WriteItemAsync(RaftItemId.Parse(itemType, applicationId, appRelativeId), contents);
    }
}
