/*
 * Maps servers, roles, environments, applications and application groups between numeric IDs and
 * names, and turns a scoped variable given by names into one given by IDs after a privilege check.
 * Each ID-to-name table is loaded on first use, from the database context or, for applications,
 * from the application cache. Each name-to-ID table is built from its ID-to-name table on its own
 * first use. ResolveScopedVariable picks the required privilege from which scope parts are filled
 * in, resolves every name, validates privileges, then rejects unknown names and a variable with no
 * scope at all.
 */
using System;
using System.Collections.Generic;
using System.Web;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api.Variables
{
    internal sealed class VariableResolver
    {
        /// <summary>
        /// Used by the server, role, environment and application-group loaders; applications are
        /// read from the application cache instead.
        /// </summary>
        private Context db;
        /// <summary>
        /// Each Lazy runs its loader once, on the first read of Value, so one resolver instance
        /// keeps the data it first loaded for the rest of its lifetime.
        /// </summary>
        private Lazy<SortedList<int,string>> serverIdToName;
        private Lazy<SortedList<int,string>> roleIdToName;
        private Lazy<SortedList<int,string>> environmentIdToName;
        private Lazy<SortedList<int,string>> applicationIdToName;
        private Lazy<SortedList<int,string>> applicationGroupIdToName;
        /// <summary>
        /// Name-to-ID tables derived from the matching ID-to-name tables above; name matching
        /// ignores case.
        /// </summary>
        private Lazy<Dictionary<string,int>> serverNameToId;
        private Lazy<Dictionary<string,int>> roleNameToId;
        private Lazy<Dictionary<string,int>> environmentNameToId;
        private Lazy<Dictionary<string,int>> applicationNameToId;
        private Lazy<Dictionary<string,int>> applicationGroupNameToId;

        public VariableResolver( Context db )
        {
            this.db = db;

            // No query runs in the constructor; each loader runs only when its table is first
            // needed.
            this.serverIdToName = new Lazy<SortedList<int, string>>( GetServers );
            this.roleIdToName = new Lazy<SortedList<int, string>>( GetRoles );
            this.environmentIdToName = new Lazy<SortedList<int, string>>( GetEnvironments );
            this.applicationIdToName = new Lazy<SortedList<int, string>>( GetApplications );
            this.applicationGroupIdToName = new Lazy<SortedList<int, string>>( GetApplicationGroups );
            // Reading a reverse table forces its ID-to-name table to load first, so both are
            // filled by one query.
            this.serverNameToId = new Lazy<Dictionary<string, int>>( () => GetReverseLookup( this.serverIdToName.Value ) );
            this.roleNameToId = new Lazy<Dictionary<string, int>>( () => GetReverseLookup( this.roleIdToName.Value ) );
            this.environmentNameToId = new Lazy<Dictionary<string, int>>( () => GetReverseLookup( this.environmentIdToName.Value ) );
            this.applicationNameToId = new Lazy<Dictionary<string, int>>( () => GetReverseLookup( this.applicationIdToName.Value ) );
            this.applicationGroupNameToId = new Lazy<Dictionary<string, int>>( () => GetReverseLookup( this.applicationGroupIdToName.Value ) );
        }

        public string GetServerName( int? serverId )
        {
            if( serverId == null )
                return null;

            // An ID not present in the loaded list yields null rather than throwing.
            return this.serverIdToName.Value.GetValueOrDefault( serverId.Value );
        }

        public string GetRoleName( int? roleId )
        {
            if( roleId == null )
                return null;

            return this.roleIdToName.Value.GetValueOrDefault( roleId.Value );
        }

        public string GetEnvironmentName( int? environmentId )
        {
            if( environmentId == null )
                return null;

            return this.environmentIdToName.Value.GetValueOrDefault( environmentId.Value );
        }

        public string GetApplicationName( int? applicationId )
        {
            if( applicationId == null )
                return null;

            return this.applicationIdToName.Value.GetValueOrDefault( applicationId.Value );
        }

        public string GetApplicationGroupName( int? applicationGroupId )
        {
            if( applicationGroupId == null )
                return null;

            return this.applicationGroupIdToName.Value.GetValueOrDefault( applicationGroupId.Value );
        }

        public int? GetServerId( string serverName )
        {
            // A null name returns null; otherwise the match is case-insensitive, so "WEB01" and
            // "web01" resolve to the same ID.
            return TryGetId( this.serverNameToId.Value, serverName );
        }

        public int? GetRoleId( string roleName )
        {
            return TryGetId( this.roleNameToId.Value, roleName );
        }

        public int? GetEnvironmentId( string environmentName )
        {
            return TryGetId( this.environmentNameToId.Value, environmentName );
        }

        public int? GetApplicationId( string applicationName )
        {
            return TryGetId( this.applicationNameToId.Value, applicationName );
        }

        public int? GetApplicationGroupId( string applicationGroupName )
        {
            return TryGetId( this.applicationGroupNameToId.Value, applicationGroupName );
        }

        public ResolvedVariable ResolveScopedVariable( ScopedVariableJsonModel variable )
        {
            // Example: Application "Foo" with Environment, ServerRole and Server empty gives
            // appOrGroupScope true and envServersScope false, so the Application privilege is
            // required; filling in Environment as well makes both true and leaves the Global
            // privilege.
            bool appOrGroupScope = !string.IsNullOrEmpty( variable.Application ) || !string.IsNullOrEmpty( variable.ApplicationGroup );
            bool envServersScope = !string.IsNullOrEmpty( variable.Environment ) || !string.IsNullOrEmpty( variable.ServerRole ) || !string.IsNullOrEmpty( variable.Server );

            var requiredPrivilege = BuildMasterSecuredTask.Variables_Manage_Global;
            if( appOrGroupScope && !envServersScope )
                requiredPrivilege = BuildMasterSecuredTask.Variables_Manage_Application;
            else if( !appOrGroupScope && envServersScope )
                requiredPrivilege = BuildMasterSecuredTask.Variables_Manage_Environment;

            // Names are resolved before the privilege check, and an unknown name becomes a null ID
            // here, so ValidatePrivileges runs with that ID as null; the 400 for the unknown name
            // is raised only if this check does not throw.
            int? serverId = GetServerId( variable.Server );
            int? roleId = GetRoleId( variable.ServerRole );
            int? environmentId = GetEnvironmentId( variable.Environment );
            int? applicationId = GetApplicationId( variable.Application );
            int? applicationGroupId = GetApplicationGroupId( variable.ApplicationGroup );
            WebUserContext.ValidatePrivileges( requiredPrivilege, applicationGroupId, applicationId, environmentId, serverId );

            // The checks run in a fixed order (server, role, environment, application, group), so
            // only the first unknown name is reported.
            if( !string.IsNullOrEmpty( variable.Server ) && serverId == null )
                throw new HttpException( 400, "Invalid server \"" + variable.Server + "\" on " + variable.Name + " variable." );
            if( !string.IsNullOrEmpty( variable.ServerRole ) && roleId == null )
                throw new HttpException( 400, "Invalid role \"" + variable.ServerRole + "\" on " + variable.Name + " variable." );
            if( !string.IsNullOrEmpty( variable.Environment ) && environmentId == null )
                throw new HttpException( 400, "Invalid environment \"" + variable.Environment + "\" on " + variable.Name + " variable." );
            if( !string.IsNullOrEmpty( variable.Application ) && applicationId == null )
                throw new HttpException( 400, "Invalid application \"" + variable.Application + "\" on " + variable.Name + " variable." );
            if( !string.IsNullOrEmpty( variable.ApplicationGroup ) && applicationGroupId == null )
                throw new HttpException( 400, "Invalid application group \"" + variable.ApplicationGroup + "\" on " + variable.Name + " variable." );

            // A variable with no server, role, environment, application or application group is
            // rejected here. That makes the global-privilege case reachable only when both an
            // application-level and an environment-level part are given.
            if( serverId == null && roleId == null && environmentId == null && applicationId == null && applicationGroupId == null )
                throw new HttpException( 400, "Variable " + variable.Name + " is missing server, role, environment, application, and application group properties." );

            // The result carries IDs only; the caller's names are not passed on apart from the
            // variable name.
            return new ResolvedVariable(
                variable.Name,
                serverId,
                roleId,
                environmentId,
                applicationId,
                applicationGroupId
            );
        }

        private SortedList<int, string> GetServers()
        {
            // Inactive servers are not requested here, so the name of an inactive server does not
            // resolve and gives a 400 in ResolveScopedVariable.
            return this.db.Servers_GetServers( IncludeInactive_Indicator: YNIndicator.No )
                .ToSortedList( s => s.Server_Id, s => s.Server_Name );
        }

        private SortedList<int, string> GetRoles()
        {
            return this.db.ServerRoles_GetServerRoles()
                .ToSortedList( r => r.ServerRole_Id, s => s.ServerRole_Name );
        }

        private SortedList<int, string> GetEnvironments()
        {
            return this.db.Environments_GetEnvironments()
                .ToSortedList( e => e.Environment_Id, e => e.Environment_Name );
        }

        private SortedList<int, string> GetApplications()
        {
            // Unlike servers, inactive applications are included, so their names and IDs still
            // resolve.
            return Privobex.BuildMaster.ApplicationCache.GetApplications( includeInactive: true )
                .ToSortedList( a => a.Application_Id, a => a.Application_Name );
        }

        private SortedList<int, string> GetApplicationGroups()
        {
            return this.db.ApplicationGroups_GetApplicationGroups()
                .ToSortedList( g => g.ApplicationGroup_Id, g => g.ApplicationGroup_Name );
        }

        private static Dictionary<string,int> GetReverseLookup( SortedList<int, string> source )
        {
            // Keys ignore case. The SortedList is walked in ascending ID order and later entries
            // overwrite earlier ones, so names that differ only by case, such as ID 3 "Web" and ID
            // 7 "web", both map to 7.
            var result = new Dictionary<string, int>( source.Count, StringComparer.OrdinalIgnoreCase );
            foreach( var kvp in source )
                result[kvp.Value] = kvp.Key;

            return result;
        }

        private static int? TryGetId( Dictionary<string, int> source, string key )
        {
            // Dictionary.TryGetValue throws on a null key, so null is turned into a null result
            // before the lookup.
            if( key == null )
                return null;

            int value;
            // A missing name gives null instead of an exception, which the callers use to tell a
            // supplied but unknown name from a matched one.
            if( !source.TryGetValue( key, out value ) )
                return null;
            return value;
        }
    }
}
