/*
 * Builds a case-insensitive catalog of API methods by reading stored procedure metadata from the
 * database and pairing each procedure name with a public static method on DB, then calls those
 * methods by reflection with arguments supplied by name. The DB method map is built on demand,
 * because each ApiMethodInfo constructor looks up its method there. The API catalog itself is
 * built the first time Methods is read. Procedures flagged internal are left out, and a missing
 * argument falls back to the parameter's default or to null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using Privobex.BuildMaster.Data;
using Privobex.Web.Handlers.Api;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api
{
    internal sealed class ApiMethodInfo
    {
        /// <summary>
        /// PublicationOnly lets concurrent first readers each run GetApiMethods, and so each query
        /// the database, but only one result is kept. A thrown exception is not cached, so a later
        /// read tries again.
        /// </summary>
        private static Lazy<ReadOnlyDictionary<string, ApiMethodInfo>> allMethods = new Lazy<ReadOnlyDictionary<string, ApiMethodInfo>>(GetApiMethods, LazyThreadSafetyMode.PublicationOnly);
        private static Lazy<ReadOnlyDictionary<string, MethodInfo>> allDbMethods = new Lazy<ReadOnlyDictionary<string, MethodInfo>>(GetDbMethods);

        private ApiMethodInfo(StoredProcInfo info)
        {
            this.Description = info.Description_Text;
            this.Remarks = info.Remarks_Text;
            this.Method = allDbMethods.Value[info.StoredProc_Name];
            // A null CSV leaves outParams null, so no parameter is marked as output; empty entries
            // such as those from "a,,b" are dropped.
            string[] outParams = info.OutputPropertyNames_Csv?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            this.Parameters = Array.AsReadOnly(this.Method.GetParameters()
                .Select(p => new ApiMethodParameterInfo(p, isOut: outParams?.Contains(p.Name, StringComparer.OrdinalIgnoreCase) ?? false))
                .ToArray()
            );
        }

        public static ReadOnlyDictionary<string, ApiMethodInfo> Methods => allMethods.Value;

        public string Name => this.Method.Name;
        public string Description { get; }
        public string Remarks { get; }
        public MethodInfo Method { get; }
        public ApiMethodReturnType ReturnType
        {
            get
            {
                // The checks run in order, so a list return is reported as Table before the
                // nested-output and row-namespace tests. Any other type falls through to
                // OutParameter.
                var type = this.Method.ReturnType;
                if (type == typeof(void))
                    return ApiMethodReturnType.Void;
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>))
                    return ApiMethodReturnType.Table;
                if (type.IsNested && type.DeclaringType == typeof(DB.Outputs))
                    return ApiMethodReturnType.Set;
                if (type.Namespace == typeof(Privobex.BuildMaster.Data.Tables.Builds_Extended).Namespace) // the row types (Data.Tables) are a namespace here
                    return ApiMethodReturnType.Row;
                return ApiMethodReturnType.OutParameter;
            }
        }
        public ReadOnlyCollection<ApiMethodParameterInfo> Parameters { get; }

        public object Invoke(IReadOnlyDictionary<string, object> args)
        {
            var methodArgs = this.MapArguments(args);
            try
            {
                return this.Method.Invoke(null, methodArgs);
            }
            catch (TargetInvocationException ex)
            {
                // Unwraps the reflection wrapper so callers see the exception the DB method itself
                // threw.
                throw ex.InnerException;
            }
        }
        private static ReadOnlyDictionary<string, MethodInfo> GetDbMethods()
        {
            // Obsolete methods are skipped. A generic definition is closed over its first
            // constraint, or over object when it has none. Among overloads sharing a name, the
            // first in reflection order wins, and lookups ignore case.
            return new ReadOnlyDictionary<string, MethodInfo>(typeof(DB).GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Where(m => m.GetCustomAttribute<ObsoleteAttribute>() == null)
                // a table-valued argument's row type is generic here: closed over its constraint, as the API passes no rows
                .Select(m => m.IsGenericMethodDefinition ? m.MakeGenericMethod(Array.ConvertAll(m.GetGenericArguments(), a => a.GetGenericParameterConstraints().FirstOrDefault() ?? typeof(object))) : m)
                .GroupBy(m => m.Name)
                .ToDictionary(m => m.Key, m => m.First(), StringComparer.OrdinalIgnoreCase));
        }
        private static ReadOnlyDictionary<string, ApiMethodInfo> GetApiMethods()
        {
            var db = new DbContext();
            // A null Internal_Indicator counts as public. Two procedures that resolve to the same
            // method name would make ToDictionary throw.
            return new ReadOnlyDictionary<string, ApiMethodInfo>(db.GetStoredProcInfo()
                .Where(s => s.Internal_Indicator != true)
                .Select(s => new ApiMethodInfo(s))
                .ToDictionary(m => m.Name, StringComparer.OrdinalIgnoreCase));
        }
        private object[] MapArguments(IReadOnlyDictionary<string, object> args)
        {
            var parameters = this.Method.GetParameters();
            var vals = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var param = parameters[i];
                if (!args.TryGetValue(param.Name, out object val))
                {
                    if (param.HasDefaultValue)
                        val = param.DefaultValue;
                    else
                        val = null; // they may want to see an error (SQL or otherwise)
                }

                // A byte array is converted only when the parameter is exactly VarBinaryInput;
                // other values pass through unchanged, so type mismatches surface from
                // Method.Invoke.
                vals[i] = val is byte[] bytes && param.ParameterType == typeof(Privobex.Data.VarBinaryInput) ? (Privobex.Data.VarBinaryInput)bytes : val;
            }
            return vals;
        }

        private sealed class DbContext : BuildMasterDatabaseContext
        {
            public DbContext()
                : base(false)
            {
            }

            public IEnumerable<StoredProcInfo> GetStoredProcInfo()
            {
                // Runs the metadata procedure with no arguments and maps each returned row onto
                // StoredProcInfo.
                return Privobex.Data.StrongDataReader.Read<StoredProcInfo>(base.Execute("__BuildMaster_GetStoredProcInfo"));
            }
        }
    }
}
