/*
 * Lazily builds the catalogue of database methods the API may call. Each non-internal stored
 * procedure listed by the database is matched by name to a public static method on DB, and that
 * method's parameters are described for callers. Both lookups are built on first use and keyed
 * ignoring case. Callers take entries from Methods and call Invoke with named arguments, which are
 * mapped onto the method's parameters by name and passed to the static method through reflection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using Privobex.BuildMaster.Data;
using Privobex.Data;
using static Privobex.BuildMaster.Data.DB;

namespace Privobex.Common.WebApplication.SimpleHandlers.Api
{
    internal sealed class ApiMethodInfo
    {
        /// <summary>
        /// Reads the stored procedure catalogue through the __BuildMaster_GetStoredProcInfo
        /// procedure.
        /// </summary>
        private sealed class DbContext : BuildMasterDatabaseContext
        {
            public DbContext() : base(false)
            {
            }

            public IEnumerable<StoredProcInfo> GetStoredProcInfo()
            {
                return this.Execute("__BuildMaster_GetStoredProcInfo").Read<StoredProcInfo>();
            }
        }

        /// <summary>
        /// PublicationOnly lets concurrent first callers each build the dictionary and keeps
        /// whichever result is published first. An exception is not cached in this mode, so a
        /// failed build is retried on the next access, while the DB-method map uses the default
        /// fully locked mode.
        /// </summary>
        private static Lazy<ReadOnlyDictionary<string, ApiMethodInfo>> allMethods = new Lazy<ReadOnlyDictionary<string,ApiMethodInfo>>(GetApiMethods, LazyThreadSafetyMode.PublicationOnly);
        private static Lazy<ReadOnlyDictionary<string, MethodInfo>> allDbMethods = new Lazy<ReadOnlyDictionary<string, MethodInfo>>(GetDbMethods);

        private ApiMethodInfo(StoredProcInfo info)
        {
            this.Description = info.Description_Text;
            this.Remarks = info.Remarks_Text;

            // A stored procedure with no matching DB method makes this indexer throw
            // KeyNotFoundException, which fails the whole catalogue build.
            this.Method = allDbMethods.Value[info.StoredProc_Name];

            // Output names arrive as a comma list with empty entries dropped, so "Id,,Name" gives
            // Id and Name. A parameter is marked as output when its name matches one of these
            // ignoring case; a null list marks none.
            var outParams = info.OutputPropertyNames_Csv?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            this.Parameters = this.Method.GetParameters()
                .Select(p => new ApiMethodParameterInfo(p, outParams?.Contains(p.Name, StringComparer.OrdinalIgnoreCase) == true))
                .ToArray()
                .AsReadOnly();
        }

        public static ReadOnlyDictionary<string, ApiMethodInfo> Methods => allMethods.Value;

        public string Name => this.Method.Name;
        public string Description { get; }
        public string Remarks { get; }
        public MethodInfo Method { get; }
        /// <summary>
        /// The checks run in order and the first match wins: void, a declared IList&lt;T&gt;, a
        /// type nested in Tables, then a type nested in Outputs; anything else counts as an
        /// out-parameter result. A return type such as List&lt;T&gt; is not the IList&lt;&gt;
        /// definition, so it falls through.
        /// </summary>
        public ApiMethodReturnType ReturnType
        {
            get
            {
                var returnType = this.Method.ReturnType;

                if (returnType == typeof(void))
                {
                    return ApiMethodReturnType.Void;
                }
                else if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(IList<>))
                {
                    return ApiMethodReturnType.Table;
                }
                else if (returnType.IsNested && returnType.DeclaringType == typeof(Tables))
                {
                    return ApiMethodReturnType.Row;
                }
                else if (returnType.IsNested && returnType.DeclaringType == typeof(Outputs))
                {
                    return ApiMethodReturnType.Set;
                }
                else
                {
                    return ApiMethodReturnType.OutParameter;
                }
            }
        }
        public ReadOnlyCollection<ApiMethodParameterInfo> Parameters { get; }

        public object Invoke(IReadOnlyDictionary<string, object> args)
        {
            var arguments = this.MapArguments(args);

            try
            {
                return this.Method.Invoke(null, arguments);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the DB method's own exception instead of the reflection wrapper, so
                // callers' catch blocks see the original type.
                throw ex.InnerException;
            }
        }

        private static ReadOnlyDictionary<string, MethodInfo> GetDbMethods()
        {
            // Obsolete methods are excluded, and for an overloaded name only the first overload
            // returned by reflection is kept.
            return new ReadOnlyDictionary<string, MethodInfo>(typeof(DB)
                .GetMethods(BindingFlags.Static | BindingFlags.Public)
                .Where(m => m.GetCustomAttribute<ObsoleteAttribute>() == null)
                .GroupBy(m => m.Name)
                .ToDictionary(m => m.Key, m => m.First(), StringComparer.OrdinalIgnoreCase));
        }

        private static ReadOnlyDictionary<string, ApiMethodInfo> GetApiMethods()
        {
            var db = new DbContext();
            return new ReadOnlyDictionary<string, ApiMethodInfo>(db.GetStoredProcInfo()
                .Where(s => !s.Internal_Indicator)
                .Select(s => new ApiMethodInfo(s))
                .ToDictionary(m => m.Name, StringComparer.OrdinalIgnoreCase));
        }

        private object[] MapArguments(IReadOnlyDictionary<string, object> args)
        {
            var methodParameters = this.Method.GetParameters();
            var arguments = new object[methodParameters.Length];

            for (int i = 0; i < methodParameters.Length; i++)
            {
                var p = methodParameters[i];

                object value;
                // Arguments are matched by parameter name using whatever comparer args has. An
                // absent argument takes the parameter's default value, or null when it has none.
                if (!args.TryGetValue(p.Name, out value))
                {
                    if (p.HasDefaultValue)
                        value = p.DefaultValue;
                    else
                        value = null;
                }

                arguments[i] = value;
            }

            return arguments;
        }
    }
}
