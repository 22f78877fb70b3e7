// DbContext
namespace Privobex.BuildMaster.Data {
  public static partial class DB {
  public sealed partial class Context : Privobex.BuildMaster.Data.BuildMasterDatabaseContext
  {
    private static partial class ArgFactory {
      public static Privobex.Data.GenericDbParameter[] Variables_GetVariable(
        int? Variable_Id
      )
      {
        // The collection expression takes the method's return type, so it yields a
        // GenericDbParameter[] of length one. Each target-typed `new (...)` takes name, DbType,
        // size, direction and value in that order, and every builder in this class uses the same
        // order.
        return
        [
          new ("@Variable_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Variable_Id),
        ];
      }
      /// <summary>
      /// A call with no arguments still gets an array back, with the same return type as the other
      /// builders. The caller can pass the result on without checking for null.
      /// </summary>
      public static Privobex.Data.GenericDbParameter[] Variables_GetVariables(
      )
      {
        // Array.Empty returns one cached zero-length array, so repeated calls allocate nothing and
        // every call returns the same instance. Callers comparing arrays by reference see them as
        // equal, and a zero-length array has no elements that anyone could change.
        return System.Array.Empty<Privobex.Data.GenericDbParameter>();
      }
      /// <summary>
      /// Every argument defaults to null, so a caller can name only the scope it needs, for example
      /// Application_Id: 7 alone. The result still holds all eight parameters, with null values for
      /// the seven it omitted. The count and order of entries never depend on which arguments were
      /// given.
      /// </summary>
      public static Privobex.Data.GenericDbParameter[] Variables_GetVariablesAccessibleFromScope(
        int? Environment_Id = default,
        int? ServerRole_Id = default,
        int? Server_Id = default,
        int? ApplicationGroup_Id = default,
        int? Application_Id = default,
        string? Variable_Name = default,
        Privobex.Data.YNIndicator? ExpandRolesAndEnvironments_Indicator = default,
        Privobex.Data.YNIndicator? IncludeSystemVariables_Indicator = default
      )
      {
        // Entries follow the method's parameter order, and each name is the C# argument name with
        // "@" in front. Nothing links the two, so renaming one without the other puts them out of
        // step. Variable_Name is the only entry with an explicit size of 50, under AnsiString. The
        // two YNIndicator? values go out as AnsiStringFixedLength, a fixed-length non-Unicode
        // string type, with -1 as size like the Int32 ids.
        return
        [
          new ("@Environment_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Environment_Id),
          new ("@ServerRole_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ServerRole_Id),
          new ("@Server_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Server_Id),
          new ("@ApplicationGroup_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ApplicationGroup_Id),
          new ("@Application_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Application_Id),
          new ("@Variable_Name", System.Data.DbType.AnsiString, 50, System.Data.ParameterDirection.Input, Variable_Name),
          new ("@ExpandRolesAndEnvironments_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, ExpandRolesAndEnvironments_Indicator),
          new ("@IncludeSystemVariables_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, IncludeSystemVariables_Indicator),
        ];
      }
      /// <summary>
      /// Takes the same five scope ids as Variables_GetVariablesAccessibleFromScope, with the same
      /// names, types and order, but no name filter or indicator flags. All five default to null,
      /// and all five are always placed in the result.
      /// </summary>
      public static Privobex.Data.GenericDbParameter[] Variables_GetVariablesForScope(
        int? Environment_Id = default,
        int? ServerRole_Id = default,
        int? Server_Id = default,
        int? ApplicationGroup_Id = default,
        int? Application_Id = default
      )
      {
        // These five entries are identical to the first five built for the accessible-from-scope
        // call. A change to one scope id's name or DbType must therefore be made in both builders
        // for the two calls to stay alike.
        return
        [
          new ("@Environment_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Environment_Id),
          new ("@ServerRole_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ServerRole_Id),
          new ("@Server_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Server_Id),
          new ("@ApplicationGroup_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ApplicationGroup_Id),
          new ("@Application_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Application_Id),
        ];
      }
    }
  }
  }
}
// Stored Procedure Outputs
namespace Privobex.BuildMaster.Data {
  public static partial class DB {
  public static partial class Outputs {
    /// <summary>
    /// Bundles twelve result lists, each typed to a different row class, into one object. Every
    /// property is required and init-only: an object initializer that leaves one out does not
    /// compile, and none can be reassigned after construction. The lists are exposed as IList,
    /// though, so whoever holds one can still add or remove items.
    /// </summary>
    public sealed class Builds_GetBuildOverview {
      /// <summary>
      /// `required` only forces the initializer to assign the property. It accepts an empty list,
      /// and an explicit null draws at most a nullable warning, so readers of these lists cannot
      /// assume they hold rows.
      /// </summary>
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Builds_Extended> Builds_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.BuildVariables> BuildVariables { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.BuildArtifacts_Extended> BuildArtifacts_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Containers_Extended> Containers_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Packages_Extended> Packages_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.PipelineStageTargetExecutions_Extended> PipelineStageTargetExecutions_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.PipelineStageDeploymentExecutions_Extended> PipelineStageDeploymentExecutions_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.BuildExecutions_Extended> BuildExecutions_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.BuildPromotions_Extended> BuildPromotions_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.BuildApprovalsReceived_Extended> BuildApprovalsReceived_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.BuildPromotionsScheduled_Extended> BuildPromotionsScheduled_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Environments_Extended> Environments_Extended { get; init; }
      /// <summary>
      /// Deconstruct lets a caller write `var (builds, variables, ...) = overview;`. The out
      /// parameters follow the property declaration order, and callers bind results by position.
      /// Reordering the properties or these parameters changes what each position receives. With
      /// `var` the caller's variables would silently take the new types, while explicitly typed
      /// variables would stop compiling.
      /// </summary>
      public void Deconstruct(
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Builds_Extended> builds_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.BuildVariables> buildVariables,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.BuildArtifacts_Extended> buildArtifacts_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Containers_Extended> containers_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Packages_Extended> packages_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.PipelineStageTargetExecutions_Extended> pipelineStageTargetExecutions_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.PipelineStageDeploymentExecutions_Extended> pipelineStageDeploymentExecutions_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.BuildExecutions_Extended> buildExecutions_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.BuildPromotions_Extended> buildPromotions_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.BuildApprovalsReceived_Extended> buildApprovalsReceived_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.BuildPromotionsScheduled_Extended> buildPromotionsScheduled_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Environments_Extended> environments_Extended
      )
      {
        // Each out parameter gets the property's reference, not a copy of the list. Changes made
        // through a deconstructed list show through this object and through any other
        // deconstruction of it.
        builds_Extended = this.Builds_Extended;
        buildVariables = this.BuildVariables;
        buildArtifacts_Extended = this.BuildArtifacts_Extended;
        containers_Extended = this.Containers_Extended;
        packages_Extended = this.Packages_Extended;
        pipelineStageTargetExecutions_Extended = this.PipelineStageTargetExecutions_Extended;
        pipelineStageDeploymentExecutions_Extended = this.PipelineStageDeploymentExecutions_Extended;
        buildExecutions_Extended = this.BuildExecutions_Extended;
        buildPromotions_Extended = this.BuildPromotions_Extended;
        buildApprovalsReceived_Extended = this.BuildApprovalsReceived_Extended;
        buildPromotionsScheduled_Extended = this.BuildPromotionsScheduled_Extended;
        // The language requires all twelve outs to be assigned before returning. A property added
        // to the class without a matching out parameter here can be read only through the property
        // itself.
        environments_Extended = this.Environments_Extended;
      }
    }
    /// <summary>
    /// Holds four result lists around configuration files: file rows, instance rows, combined
    /// version rows and modified-instance version rows. Its properties, types and order are
    /// identical to ConfigurationFiles_GetConfigurationFiles, but the two are distinct classes, so
    /// a value of one cannot be assigned to a variable of the other.
    /// </summary>
    public sealed class ConfigurationFiles_GetConfigurationFile {
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ConfigurationFiles_Extended> ConfigurationFiles_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ConfigurationFileInstances_Extended> ConfigurationFileInstances_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ConfigurationFileVersions_Combined> ConfigurationFileVersions_Combined { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ConfigurationFileVersions_ModifiedInstances> ConfigurationFileVersions_ModifiedInstances { get; init; }
      /// <summary>
      /// Positions are files, instances, combined versions, then modified-instance versions, the
      /// same order ConfigurationFiles_GetConfigurationFiles uses. Code that deconstructs either
      /// result the same way reads the same lists.
      /// </summary>
      public void Deconstruct(
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ConfigurationFiles_Extended> configurationFiles_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ConfigurationFileInstances_Extended> configurationFileInstances_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ConfigurationFileVersions_Combined> configurationFileVersions_Combined,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ConfigurationFileVersions_ModifiedInstances> configurationFileVersions_ModifiedInstances
      )
      {
        // Only references are handed out here, so the lists seen by the caller are the very ones
        // set in the initializer.
        configurationFiles_Extended = this.ConfigurationFiles_Extended;
        configurationFileInstances_Extended = this.ConfigurationFileInstances_Extended;
        configurationFileVersions_Combined = this.ConfigurationFileVersions_Combined;
        configurationFileVersions_ModifiedInstances = this.ConfigurationFileVersions_ModifiedInstances;
      }
    }
    /// <summary>
    /// Same four required lists as the single-file class above, with the same Deconstruct order.
    /// Any row type change made to one class has to be repeated here for the two to keep matching.
    /// </summary>
    public sealed class ConfigurationFiles_GetConfigurationFiles {
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ConfigurationFiles_Extended> ConfigurationFiles_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ConfigurationFileInstances_Extended> ConfigurationFileInstances_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ConfigurationFileVersions_Combined> ConfigurationFileVersions_Combined { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ConfigurationFileVersions_ModifiedInstances> ConfigurationFileVersions_ModifiedInstances { get; init; }
      public void Deconstruct(
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ConfigurationFiles_Extended> configurationFiles_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ConfigurationFileInstances_Extended> configurationFileInstances_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ConfigurationFileVersions_Combined> configurationFileVersions_Combined,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ConfigurationFileVersions_ModifiedInstances> configurationFileVersions_ModifiedInstances
      )
      {
        configurationFiles_Extended = this.ConfigurationFiles_Extended;
        configurationFileInstances_Extended = this.ConfigurationFileInstances_Extended;
        configurationFileVersions_Combined = this.ConfigurationFileVersions_Combined;
        configurationFileVersions_ModifiedInstances = this.ConfigurationFileVersions_ModifiedInstances;
      }
    }
    /// <summary>
    /// Environments and servers come back as two separate lists, and this class keeps no link
    /// between their rows. Matching a server to an environment is left to whoever reads the rows.
    /// </summary>
    public sealed class Environments_GetEnvironment {
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Environments_Extended> Environments_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Servers> Servers { get; init; }
      public void Deconstruct(
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Environments_Extended> environments_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Servers> servers
      )
      {
        // The environment list comes first and the server list second, so `var (envs, servers) =
        // result;` binds them in that order.
        environments_Extended = this.Environments_Extended;
        servers = this.Servers;
      }
    }
    /// <summary>
    /// Puts an EnvironmentServers_Extended list between the environment and server lists.
    /// Deconstruct yields environments, environment-server rows, then servers, and the middle list
    /// has a different row type from the Servers list used elsewhere.
    /// </summary>
    public sealed class Environments_GetEnvironmentsAndServers {
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Environments_Extended> Environments_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EnvironmentServers_Extended> EnvironmentServers_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Servers> Servers { get; init; }
      public void Deconstruct(
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Environments_Extended> environments_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EnvironmentServers_Extended> environmentServers_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Servers> servers
      )
      {
        environments_Extended = this.Environments_Extended;
        environmentServers_Extended = this.EnvironmentServers_Extended;
        servers = this.Servers;
      }
    }
    /// <summary>
    /// Five required lists around event listeners: the listeners and their application, application
    /// group, stage and event rows. The shape and Deconstruct order are identical to
    /// EventListeners_GetEventListeners.
    /// </summary>
    public sealed class EventListeners_GetEventListener {
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EventListeners> EventListeners { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EventListenerApplications> EventListenerApplications { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EventListenerApplicationGroups> EventListenerApplicationGroups { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EventListenerStages> EventListenerStages { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EventListenerEvents> EventListenerEvents { get; init; }
      public void Deconstruct(
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EventListeners> eventListeners,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EventListenerApplications> eventListenerApplications,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EventListenerApplicationGroups> eventListenerApplicationGroups,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EventListenerStages> eventListenerStages,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EventListenerEvents> eventListenerEvents
      )
      {
        // Assignment order here mirrors the out parameter order, listeners first and event rows
        // last. The two event-listener result classes deconstruct into the same positions.
        eventListeners = this.EventListeners;
        eventListenerApplications = this.EventListenerApplications;
        eventListenerApplicationGroups = this.EventListenerApplicationGroups;
        eventListenerStages = this.EventListenerStages;
        eventListenerEvents = this.EventListenerEvents;
      }
    }
    /// <summary>
    /// Identical in properties, types and order to EventListeners_GetEventListener, but a separate
    /// type, so code written against one does not accept the other.
    /// </summary>
    public sealed class EventListeners_GetEventListeners {
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EventListeners> EventListeners { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EventListenerApplications> EventListenerApplications { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EventListenerApplicationGroups> EventListenerApplicationGroups { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EventListenerStages> EventListenerStages { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EventListenerEvents> EventListenerEvents { get; init; }
      public void Deconstruct(
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EventListeners> eventListeners,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EventListenerApplications> eventListenerApplications,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EventListenerApplicationGroups> eventListenerApplicationGroups,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EventListenerStages> eventListenerStages,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EventListenerEvents> eventListenerEvents
      )
      {
        eventListeners = this.EventListeners;
        eventListenerApplications = this.EventListenerApplications;
        eventListenerApplicationGroups = this.EventListenerApplicationGroups;
        eventListenerStages = this.EventListenerStages;
        eventListenerEvents = this.EventListenerEvents;
      }
    }
    /// <summary>
    /// Two required lists, occurrence rows and their detail rows. Any link between a detail row and
    /// its occurrence lives in the row types, not in this class.
    /// </summary>
    public sealed class Events_GetEventOccurrence {
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EventOccurences_Extended> EventOccurences_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EventOccurenceDetails> EventOccurenceDetails { get; init; }
      public void Deconstruct(
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EventOccurences_Extended> eventOccurences_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EventOccurenceDetails> eventOccurenceDetails
      )
      {
        // Occurrence rows come out first and detail rows second.
        eventOccurences_Extended = this.EventOccurences_Extended;
        eventOccurenceDetails = this.EventOccurenceDetails;
      }
    }
    /// <summary>
    /// Six required lists: servers, environments, server roles, environment-server rows,
    /// server-role-server rows and variables. Its first three positions use the same row types in
    /// the same order as Servers_GetServer.
    /// </summary>
    public sealed class Infrastructure_GetInfrastructure {
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Servers> Servers { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Environments_Extended> Environments_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ServerRoles_Extended> ServerRoles_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EnvironmentServers_Extended> EnvironmentServers_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ServerRoleServers> ServerRoleServers { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Variables> Variables { get; init; }
      public void Deconstruct(
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Servers> servers,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Environments_Extended> environments_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ServerRoles_Extended> serverRoles_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EnvironmentServers_Extended> environmentServers_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ServerRoleServers> serverRoleServers,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Variables> variables
      )
      {
        // Servers fill the first position and variables the last. A caller that takes only the
        // first three outs by position gets the same types it would from Servers_GetServer, though
        // it still has to supply all six variables, with discards if needed.
        servers = this.Servers;
        environments_Extended = this.Environments_Extended;
        serverRoles_Extended = this.ServerRoles_Extended;
        environmentServers_Extended = this.EnvironmentServers_Extended;
        serverRoleServers = this.ServerRoleServers;
        variables = this.Variables;
      }
    }
    /// <summary>
    /// Two required lists, release rows and release configuration file rows, deconstructed in that
    /// order.
    /// </summary>
    public sealed class Releases_GetRelease {
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Releases_Extended> Releases_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ReleaseConfigurationFiles> ReleaseConfigurationFiles { get; init; }
      public void Deconstruct(
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Releases_Extended> releases_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ReleaseConfigurationFiles> releaseConfigurationFiles
      )
      {
        releases_Extended = this.Releases_Extended;
        releaseConfigurationFiles = this.ReleaseConfigurationFiles;
      }
    }
    /// <summary>
    /// Unlike the other classes, this one mixes a single row with a list. The repository row is not
    /// marked required, so an initializer may omit it; it then keeps its type's default value, and
    /// Deconstruct hands that default out unchanged.
    /// </summary>
    public sealed class RemoteRepositories_GetRemoteRepository {
      /// <summary>
      /// A caller must handle the case where this was never set, since nothing here enforces it,
      /// while the branch list below must be assigned at construction.
      /// </summary>
      public Privobex.BuildMaster.Data.Tables.RemoteRepositories RemoteRepositories { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.RemoteRepositoryBranches> RemoteRepositoryBranches { get; init; }
      public void Deconstruct(
        out Privobex.BuildMaster.Data.Tables.RemoteRepositories remoteRepositories,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.RemoteRepositoryBranches> remoteRepositoryBranches
      )
      {
        // The single row is passed out as is, with no check for a default value.
        remoteRepositories = this.RemoteRepositories;
        remoteRepositoryBranches = this.RemoteRepositoryBranches;
      }
    }
    /// <summary>
    /// Same mixed shape as the repository result: a single monitor row that is not required, plus a
    /// required list of monitor states.
    /// </summary>
    public sealed class ResourceMonitors_GetResourceMonitor {
      /// <summary>
      /// If an initializer skips this property it keeps its type's default. Only
      /// ResourceMonitorStates is guaranteed to have been assigned.
      /// </summary>
      public Privobex.BuildMaster.Data.Tables.ResourceMonitors_Extended ResourceMonitors_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ResourceMonitorStates> ResourceMonitorStates { get; init; }
      public void Deconstruct(
        out Privobex.BuildMaster.Data.Tables.ResourceMonitors_Extended resourceMonitors_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ResourceMonitorStates> resourceMonitorStates
      )
      {
        // The monitor row comes first and its state list second.
        resourceMonitors_Extended = this.ResourceMonitors_Extended;
        resourceMonitorStates = this.ResourceMonitorStates;
      }
    }
    /// <summary>
    /// The plural counterpart holds the monitor rows as a required list rather than a single
    /// optional row. Deconstruct has the same two positions, but the first out has a list type here
    /// and a row type in ResourceMonitors_GetResourceMonitor.
    /// </summary>
    public sealed class ResourceMonitors_GetResourceMonitors {
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ResourceMonitors_Extended> ResourceMonitors_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ResourceMonitorStates> ResourceMonitorStates { get; init; }
      public void Deconstruct(
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ResourceMonitors_Extended> resourceMonitors_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ResourceMonitorStates> resourceMonitorStates
      )
      {
        // A caller switching between the two resource monitor results cannot reuse explicitly
        // typed deconstruction code, because the first position changes between a row and a list.
        resourceMonitors_Extended = this.ResourceMonitors_Extended;
        resourceMonitorStates = this.ResourceMonitorStates;
      }
    }
    /// <summary>
    /// Three required lists: servers, environments and server roles. Servers is a list here too, so
    /// a caller expecting one server must pick an element itself and decide what to do when the
    /// list is empty or holds more than one.
    /// </summary>
    public sealed class Servers_GetServer {
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Servers> Servers { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Environments_Extended> Environments_Extended { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ServerRoles_Extended> ServerRoles_Extended { get; init; }
      public void Deconstruct(
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Servers> servers,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Environments_Extended> environments_Extended,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ServerRoles_Extended> serverRoles_Extended
      )
      {
        // Order is servers, environments, server roles, matching the first three positions of
        // Infrastructure_GetInfrastructure.
        servers = this.Servers;
        environments_Extended = this.Environments_Extended;
        serverRoles_Extended = this.ServerRoles_Extended;
      }
    }
    /// <summary>
    /// Three required lists, but unlike Servers_GetServer it carries ServerRoleServers and
    /// EnvironmentServers_Extended rather than ServerRoles_Extended and Environments_Extended.
    /// Position two and three hold different row types than in the other server result.
    /// </summary>
    public sealed class Servers_SearchServers {
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Servers> Servers { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ServerRoleServers> ServerRoleServers { get; init; }
      public required System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EnvironmentServers_Extended> EnvironmentServers_Extended { get; init; }
      public void Deconstruct(
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.Servers> servers,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.ServerRoleServers> serverRoleServers,
        out System.Collections.Generic.IList<Privobex.BuildMaster.Data.Tables.EnvironmentServers_Extended> environmentServers_Extended
      )
      {
        // Order is servers, server-role-server rows, then environment-server rows. Each out
        // receives the stored reference, so edits through it reach this object's lists.
        servers = this.Servers;
        serverRoleServers = this.ServerRoleServers;
        environmentServers_Extended = this.EnvironmentServers_Extended;
      }
    }
  }
  }
}
