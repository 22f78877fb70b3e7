/*
 * Keeps pipeline load results in memory: the global pipelines in one LazyCached list built with a
 * thirty-minute span, and each application's pipelines in a MemoryCache entry keyed by its Id
 * string that expires thirty minutes after loading. Public readers return new filtered lists, so
 * the cached lists themselves are not exposed. Lookups by id search the unfiltered lists.
 * UpdateCache patches a cached application list in place, while any global change just drops the
 * global list so the next read rebuilds it.
 */
using System.Runtime.Caching;
using Privobex.BuildMaster.Rafts;
using Privobex.Diagnostics;
using Privobex.Extensibility.RaftRepositories;

namespace Privobex.BuildMaster.Pipelines;

public static class PipelineCache
{
    private static readonly MemoryCache appCache = new("AppPipelineCache", null);
    private static readonly LazyCached<List<PipelineLoadResults>> globals = new(GetGlobalPipelines, TimeSpan.FromMinutes(30));

    private static IReadOnlyList<PipelineLoadResults> FilterPipelines(IEnumerable<PipelineLoadResults> pipelines, bool includeInvalid = false, bool includeInactive = false)
    {
        // A result passes only if it is valid (unless includeInvalid) and has a non-null, Active
        // Pipeline (unless includeInactive); a null Pipeline counts as inactive.
        return [.. pipelines
            .Where(lr => includeInvalid || lr.Valid)
            .Where(lr => includeInactive || (lr.Pipeline?.Active ?? false))
            ];
    }

    public static IReadOnlyList<PipelineLoadResults> GetGlobalPipelines(bool includeInvalid = false, bool includeInactive = false)
    {
        return FilterPipelines(globals.Value, includeInvalid, includeInactive);
    }

    public static IReadOnlyList<PipelineLoadResults> GetApplicationPipelines(ApplicationId applicationId, bool includeInvalid = false, bool includeInactive = false)
    {
        var key = applicationId.Id.ToString();
        // Both a missing entry and an entry that is not a list count as a miss and trigger a load
        // from RaftItems.
        if (appCache.Get(key) is not List<PipelineLoadResults> pipelines)
        {
            pipelines = GetApplicationPipelinesInternal(applicationId);
            appCache.Set(key, pipelines, DateTimeOffset.Now.AddMinutes(30));
        }

        return FilterPipelines(pipelines, includeInvalid, includeInactive);
    }

    public static IReadOnlyList<PipelineLoadResults> GetPipelinesAccessibleToApplication(ApplicationId applicationId, bool includeInvalid = false, bool includeInactive = false)
    {
        var application = GetApplicationPipelines(applicationId, includeInvalid, includeInactive);
        var globals = GetGlobalPipelines(includeInvalid, includeInactive);
        // Application pipelines come first, then globals, both filtered with the same flags; no
        // duplicates are removed.
        return [.. application.Concat(globals)];
    }

    public static void InvalidateGlobals()
    {
        globals.Invalidate();
    }

    public static void InvalidateApplication(ApplicationId applicationId)
    {
        appCache.Remove(applicationId.Id.ToString());
    }

    public static void InvalidateAll()
    {
        globals.Invalidate();
        // Keys are copied with ToList before removal so the cache is not enumerated while it
        // changes.
        foreach (var key in appCache.Select(i => i.Key).ToList())
            appCache.Remove(key);
    }

    public static PipelineLoadResults GetPipeline(ApplicationId applicationId, string appRelativeId)
    {
        if (string.IsNullOrEmpty(appRelativeId))
            return new PipelineLoadResults("(empty)", "PipelineId is null or empty.");

        // Parse failures become an invalid result carrying the exception message instead of being
        // thrown.
        try
        {
            return GetPipeline(RaftItemId.Parse(RaftItemType.Pipeline, applicationId, appRelativeId));
        }
        catch (Exception ex)
        {
            return new PipelineLoadResults(appRelativeId, ex.Message);
        }
    }

    public static PipelineLoadResults GetPipeline(RaftItemId pipelineId)
    {
        if (pipelineId == null)
            throw new ArgumentNullException(nameof(pipelineId));

        if (pipelineId.ApplicationId.IsNotGlobal)
        {
            // Passing true, true keeps invalid and inactive pipelines findable; the search is
            // linear and compares ids with ==.
            foreach (var pipeline in GetApplicationPipelines(pipelineId.ApplicationId, true, true))
            {
                if (pipeline.PipelineId == pipelineId)
                    return pipeline;
            }

            return new PipelineLoadResults(pipelineId, $"\"{pipelineId.ItemName}\" was not found in Application \"{pipelineId.ApplicationId.Name}\"'s pipeline cache.");
        }
        else
        {
            foreach (var pipeline in GetGlobalPipelines(true, true))
            {
                if (pipeline.PipelineId == pipelineId)
                    return pipeline;
            }

            return new PipelineLoadResults(pipelineId, $"\"{pipelineId.ItemName}\" was not found in Global pipeline cache.");
        }
    }


    public static void UpdateCache(PipelineLoadResults pipeline)
    {
        // Only valid, existing results with an id are merged; others are silently ignored.
        if (!pipeline.Valid || !pipeline.Exists || pipeline.PipelineId == null)
            return;

        if (pipeline.PipelineId.ApplicationId.IsNotGlobal)
        {
            var key = pipeline.PipelineId.ApplicationId.Id.ToString();
            // If the application is not cached, there is nothing to patch; its next read loads
            // fresh data.
            if (appCache.Get(key) is not List<PipelineLoadResults> pipelines)
                return;

            // An existing entry with the same id is replaced, otherwise the result is appended;
            // the cached list is changed in place, so later reads see it.
            var index = pipelines.FindIndex(p => pipeline.PipelineId == p.PipelineId);
            if (index < 0)
                pipelines.Add(pipeline);
            else
                pipelines[index] = pipeline;
        }
        else
        {
            // The global list is not patched but dropped whole.
            globals.Invalidate();
        }
    }

    private static List<PipelineLoadResults> GetGlobalPipelines()
    {
        return [.. RaftItems.GetItems(ApplicationId.Global, RaftItemType.Pipeline).Select(lr => Pipeline.FromLoadResults(lr))];
    }

    private static List<PipelineLoadResults> GetApplicationPipelinesInternal(ApplicationId applicationId)
    {
        // A global id yields an empty list, so global pipelines never appear in the application
        // cache.
        return applicationId.IsGlobal
            ? []
            : [.. RaftItems.GetItems(applicationId, RaftItemType.Pipeline).Select(lr => Pipeline.FromLoadResults(lr))];
    }
}
