/*
 * Builds runtime objects from stored database rows: user directories and agents are deserialized
 * from their persisted XML configuration, and raft repositories are either deserialized or created
 * as database-backed repositories. Lookups by ID read the row through DB or ApplicationCache first
 * and then pass it to the row-based overloads. Application rafts resolve the application's named
 * raft, or the default raft, and then narrow it to that application.
 */
#pragma warning disable 1591

using System;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.RaftRepositories;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility.Agents;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.UserDirectories;
using Privobex.Serialization;

namespace Privobex.BuildMaster
{
    public static partial class Factory
    {
        /// <summary>
        /// Any exception, including the ArgumentNullException for a null row or a failed
        /// deserialization, is swallowed and turned into null.
        /// </summary>
        public static UserDirectory TryCreateUserDirectory(UserDirectories d)
        {
            try
            {
                return CreateUserDirectory(d);
            }
            catch
            {
                return null;
            }
        }
        public static UserDirectory CreateUserDirectory(UserDirectories d)
        {
            if (d == null)
                throw new ArgumentNullException(nameof(d));

            return Persistence.DeserializeFromPersistedObjectXml<UserDirectory>(d.UserDirectory_Configuration, true);
        }
        /// <summary>
        /// Scans every directory row for the matching ID; an unknown ID yields null rather than
        /// throwing.
        /// </summary>
        public static UserDirectory CreateUserDirectory(int userDirectoryId)
        {
            var userDirectories = DB.UserDirectories_GetDirectories().FirstOrDefault(d => d.UserDirectory_Id == userDirectoryId);
            if (userDirectories != null)
                return CreateUserDirectory(userDirectories);

            return null;
        }

        public static Agent CreateAgent(Data.Tables.Servers s)
        {
            if (s == null)
                throw new ArgumentNullException(nameof(s));

            return Persistence.DeserializeFromPersistedObjectXml<Agent>(s.Agent_Configuration, true);
        }
        /// <summary>
        /// If the query returns no server row, FirstOrDefault gives null and CreateAgent throws
        /// ArgumentNullException.
        /// </summary>
        public static async Task<Agent> CreateAgentAsync(int serverId)
        {
            var server = await DB.Servers_GetServerAsync(serverId).ConfigureAwait(false);
            return CreateAgent(server.Servers.FirstOrDefault());
        }

        public static RaftRepository2 CreateRaft(RaftId raftId)
        {
            var name = raftId.Name;
            // Only the raft name is used for the lookup; the first argument is passed as null.
            return CreateRaftFromTableInfo(DB.Rafts_GetRaft(null, name));
        }
        public static async Task<RaftRepository2> CreateRaftAsync(RaftId raftId)
        {
            var name = raftId.Name;
            return CreateRaftFromTableInfo(await DB.Rafts_GetRaftAsync(null, name).ConfigureAwait(false));
        }
        /// <summary>
        /// With the async flag false the private method never reaches an await, so the task is
        /// already complete and Result does not wait.
        /// </summary>
        public static RaftRepository2 CreateApplicationRaft(ApplicationId applicationId)
        {
            return CreateRaftAsync(false, applicationId).Result;
        }
        public static Task<RaftRepository2> CreateApplicationRaftAsync(ApplicationId applicationId)
        {
            return CreateRaftAsync(true, applicationId);
        }
        /// <summary>
        /// A row with no configuration text is a raft kept in the database: an empty
        /// Raft_Configuration gives a DatabaseRaftRepository2 for that row's ID and name. Otherwise
        /// the deserialized raft has its ID and name overwritten from the row.
        /// </summary>
        public static RaftRepository2 CreateRaftFromTableInfo(Data.Tables.Rafts raftInfo)
        {
            if (raftInfo == null)
                return null;
            else if (string.IsNullOrEmpty(raftInfo.Raft_Configuration))
                return new DatabaseRaftRepository2(raftInfo.Raft_Id) { RaftName = raftInfo.Raft_Name };
            else
            {
                var raft = Persistence.DeserializeFromPersistedObjectXml<RaftRepository2>(raftInfo.Raft_Configuration, true);
                raft.RaftId = raftInfo.Raft_Id;
                raft.RaftName = raftInfo.Raft_Name;
                return raft;
            }
        }
        /// <summary>
        /// The flag picks the sync or async call at each step, so one body serves both public entry
        /// points. Global applications, unknown applications and missing rafts all return null.
        /// </summary>
        private static async Task<RaftRepository2> CreateRaftAsync(bool async, ApplicationId applicationId)
        {
            if (applicationId.IsGlobal)
                return null;

            var application = ApplicationCache.GetApplication(applicationId.Id);
            if (application == null)
                return null;

            var raftId = string.IsNullOrEmpty(application.Raft_Name)
                ? RaftId.DefaultRaftId
                : new RaftId(application.Raft_Name);

            var raft = async
                ? await CreateRaftAsync(raftId).ConfigureAwait(false)
                : CreateRaft(raftId);
            if (raft == null)
                return null;

            // Database rafts are scoped by setting ApplicationId on the same instance, which is
            // returned without disposal.
            if (raft is DatabaseRaftRepository2 databaseRaft)
            {
                databaseRaft.ApplicationId = applicationId;
                return databaseRaft;
            }
            else
            {
                // Other rafts produce a separate project-scoped repository for the application's
                // name, and the unscoped raft is then disposed; the caller owns only the returned
                // repository.
                var pkgRaft = async
                    ? await raft.GetProjectScopedRaftRepositoryAsync(applicationId.Name).ConfigureAwait(false)
                    : raft.GetProjectScopedRaftRepository(applicationId.Name);
                raft.Dispose();
                return pkgRaft;
            }
        }
    }
}
