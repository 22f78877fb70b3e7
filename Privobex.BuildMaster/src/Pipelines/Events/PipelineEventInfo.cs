/*
 * Bundles the event, the database context and the triggering build for listeners.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;

namespace Privobex.BuildMaster.Pipelines.Events;

public sealed record PipelineEventInfo(PipelineEvent Event, DB.Context Db, Builds_Extended BuildInfo);
