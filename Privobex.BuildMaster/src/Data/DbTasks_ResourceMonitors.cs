using BlackBox;
using Privobex.Data;
using Privobex.Extensions;
using Privobex.Extensions.PackageSources;
using TableTypes = Privobex.BuildMaster.Data.TableTypes;

namespace Privobex.BuildMaster.Data;
#nullable enable

/// <summary>
/// Provides database access methods for BuildMaster.
/// </summary>
public static partial class DB
{
    /// <summary>
    /// Creates or updates resource monitors.
    /// </summary>
    /// <returns>Scalar value.</returns>
    public static int? ResourceMonitors_CreateOrUpdateResourceMonitor(
        string? ResourceMonitor_Configuration,
        string? Trigger_Configuration,
        int? Application_Id,
        int? SecureResource_Id,
        YNIndicator? Inactive_Indicator,
        int? ResourceMonitor_Id = null
    )
    {
        // Leaving ResourceMonitor_Id null means no existing monitor is named, so the call is
        // treated as creating one; the scalar returned is nullable.
        return Context.Default.ResourceMonitors_CreateOrUpdateResourceMonitor(
            ResourceMonitor_Configuration,
            Trigger_Configuration,
            Application_Id,
            SecureResource_Id,
            Inactive_Indicator,
            ResourceMonitor_Id
        );
    }
    /// <summary>
    /// Creates or updates resource monitors.
    /// </summary>
    /// <returns>Scalar value.</returns>
    public static Task<int?> ResourceMonitors_CreateOrUpdateResourceMonitorAsync(
        string? ResourceMonitor_Configuration,
        string? Trigger_Configuration,
        int? Application_Id,
        int? SecureResource_Id,
        YNIndicator? Inactive_Indicator,
        int? ResourceMonitor_Id = null
    )
    {
        // Same argument order as the synchronous overload; both configuration strings come before
        // the ids.
        return Context.Default.ResourceMonitors_CreateOrUpdateResourceMonitorAsync(
            ResourceMonitor_Configuration,
            Trigger_Configuration,
            Application_Id,
            SecureResource_Id,
            Inactive_Indicator,
            ResourceMonitor_Id
        );
    }

    /// <summary>
    /// Deletes a resource monitor.
    /// </summary>
    public static void ResourceMonitors_DeleteResourceMonitor(
        int? ResourceMonitor_Id
    )
    {
        Context.Default.ResourceMonitors_DeleteResourceMonitor(
            ResourceMonitor_Id
        );
    }
    /// <summary>
    /// Deletes a resource monitor.
    /// </summary>
    public static Task ResourceMonitors_DeleteResourceMonitorAsync(
        int? ResourceMonitor_Id
    )
    {
        return Context.Default.ResourceMonitors_DeleteResourceMonitorAsync(
            ResourceMonitor_Id
        );
    }

    /// <summary>
    /// Gets a resource monitor.
    /// </summary>
    /// <returns>Return value is the output parameters of the stored procedure.</returns>
    public static Outputs.ResourceMonitors_GetResourceMonitor ResourceMonitors_GetResourceMonitor(
        int? ResourceMonitor_Id
    )
    {
        return Context.Default.ResourceMonitors_GetResourceMonitor(
            ResourceMonitor_Id
        );
    }
    /// <summary>
    /// Gets a resource monitor.
    /// </summary>
    /// <returns>Return value is the output parameters of the stored procedure.</returns>
    public static Task<Outputs.ResourceMonitors_GetResourceMonitor> ResourceMonitors_GetResourceMonitorAsync(
        int? ResourceMonitor_Id
    )
    {
        return Context.Default.ResourceMonitors_GetResourceMonitorAsync(
            ResourceMonitor_Id
        );
    }

    /// <summary>
    /// Gets resource monitors.
    /// </summary>
    /// <returns>Return value is the output parameters of the stored procedure.</returns>
    public static Outputs.ResourceMonitors_GetResourceMonitors ResourceMonitors_GetResourceMonitors(
        int? Application_Id = null,
        int? SecureResource_Id = null
    )
    {
        // Both filters are optional and default to null; the result is output parameters, not a
        // list.
        return Context.Default.ResourceMonitors_GetResourceMonitors(
            Application_Id,
            SecureResource_Id
        );
    }
    /// <summary>
    /// Gets resource monitors.
    /// </summary>
    /// <returns>Return value is the output parameters of the stored procedure.</returns>
    public static Task<Outputs.ResourceMonitors_GetResourceMonitors> ResourceMonitors_GetResourceMonitorsAsync(
        int? Application_Id = null,
        int? SecureResource_Id = null
    )
    {
        return Context.Default.ResourceMonitors_GetResourceMonitorsAsync(
            Application_Id,
            SecureResource_Id
        );
    }

    /// <summary>
    /// Updates the states of a resource monitor.
    /// </summary>
    public static void ResourceMonitors_UpdateStates<TResourceMonitorStateData>(
        int? ResourceMonitor_Id,
        IEnumerable<TResourceMonitorStateData> ResourceMonitorStateData_Table,
        string? LastRunErrorMessage_Text,
        string? LastRunErrorStack_Text
    )
        where TResourceMonitorStateData : TableTypes.IResourceMonitorStateData
    {
        // State rows and the last-run error text are sent in a single procedure call, so they are
        // recorded together.
        Context.Default.ResourceMonitors_UpdateStates(
            ResourceMonitor_Id,
            ResourceMonitorStateData_Table,
            LastRunErrorMessage_Text,
            LastRunErrorStack_Text
        );
    }
    /// <summary>
    /// Updates the states of a resource monitor.
    /// </summary>
    public static Task ResourceMonitors_UpdateStatesAsync<TResourceMonitorStateData>(
        int? ResourceMonitor_Id,
        IEnumerable<TResourceMonitorStateData> ResourceMonitorStateData_Table,
        string? LastRunErrorMessage_Text,
        string? LastRunErrorStack_Text
    )
        where TResourceMonitorStateData : TableTypes.IResourceMonitorStateData
    {
        // Async form of the state update; the generic table is passed through unread.
        return Context.Default.ResourceMonitors_UpdateStatesAsync(
            ResourceMonitor_Id,
            ResourceMonitorStateData_Table,
            LastRunErrorMessage_Text,
            LastRunErrorStack_Text
        );
    }
}
