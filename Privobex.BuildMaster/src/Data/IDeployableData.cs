/*
 * Exposes read-only identity, audit and owning-application values, so callers can read these
 * fields the same way from any implementing data row.
 */
using System;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// Common interface for Deployment, Deployable, and Release
    /// </summary>
    public interface IDeployableData
    {
        int Deployable_Id { get; }
        string Deployable_Name { get; }
        string CreatedBy_User_Name { get; }
        /// <summary>
        /// Nullable, so an implementer may have no recorded date.
        /// </summary>
        DateTime? CreatedOn_Date { get; }
        string ModifiedBy_User_Name { get; }
        DateTime? ModifiedOn_Date { get; }
        int Application_Id { get; }
        string Application_Name { get; }
    }
}
