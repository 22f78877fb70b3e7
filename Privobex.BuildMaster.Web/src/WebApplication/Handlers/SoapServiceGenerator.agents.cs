using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Web.Services;
using Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api;
using Privobex.Data;

namespace Privobex.BuildMaster.Web.WebApplication.Handlers
{
    /// <summary>
    /// The native API as a SOAP service: a web service type generated once with a web method for each
    /// method of the JSON API (<see cref="ApiMethodInfo.Methods"/>), taking the API key first, then the
    /// method's arguments; System.Web.Services serves it (and its WSDL). Rows, tables and result sets
    /// come back as a DataSet, other values as they are (Y/N flags as "Y" or "N").
    /// </summary>
    public static partial class SoapServiceGenerator
    {
        private const string ServiceNamespace = "urn:privobex:buildmaster:api";
        private static readonly Lazy<Type> webServiceType = new Lazy<Type>(GenerateWebServiceType);

        /// <summary>Arguments and results the SOAP serializer can carry as they are.</summary>
        private static readonly HashSet<Type> SimpleTypes = new HashSet<Type>
        {
            typeof(string), typeof(int), typeof(long), typeof(short), typeof(bool), typeof(decimal), typeof(double),
            typeof(DateTime), typeof(Guid), typeof(byte[])
        };

        public static Type GetWebServiceType() => webServiceType.Value;

        /// <summary>
        /// Runs one API method for a generated web method: checks the key as the JSON API does, then
        /// passes the arguments by name.
        /// </summary>
        public static object Invoke(string methodName, string apiKey, object[] args)
        {
            ApiKeyValidator.ValidateKey(apiKey);

            var method = ApiMethodInfo.Methods[methodName];
            var namedArgs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < method.Parameters.Count; i++)
            {
                var param = method.Parameters[i];
                var value = args[i];
                if (value is string s && (Nullable.GetUnderlyingType(param.Type) ?? param.Type) == typeof(YNIndicator))
                    value = string.IsNullOrEmpty(s) ? null : (object)(YNIndicator)s;
                if (value != null)
                    namedArgs[param.Name] = value;
            }

            var result = method.Invoke(namedArgs);
            return GetSoapReturnType(method) == typeof(DataSet) ? ToDataSet(result) : result is YNIndicator yn ? (string)yn : result;
        }

        private static Type GenerateWebServiceType()
        {
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Privobex.BuildMaster.Web.SoapApi"), AssemblyBuilderAccess.Run);
            var module = assembly.DefineDynamicModule("Privobex.BuildMaster.Web.SoapApi");
            var type = module.DefineType("BuildMasterApi", TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.Class, typeof(WebService));
            type.SetCustomAttribute(new CustomAttributeBuilder(
                typeof(WebServiceAttribute).GetConstructor(Type.EmptyTypes),
                new object[0],
                new[] { typeof(WebServiceAttribute).GetProperty(nameof(WebServiceAttribute.Namespace)) },
                new object[] { ServiceNamespace }));
            type.DefineDefaultConstructor(MethodAttributes.Public);

            var invoke = typeof(SoapServiceGenerator).GetMethod(nameof(Invoke));
            var webMethod = new CustomAttributeBuilder(typeof(WebMethodAttribute).GetConstructor(Type.EmptyTypes), new object[0]);

            // methods whose arguments the serializer can't carry (table-valued ones) are left out
            foreach (var method in ApiMethodInfo.Methods.Values.Where(m => m.Parameters.All(p => IsSimple(p.SoapType))).OrderBy(m => m.Name))
            {
                var returnType = GetSoapReturnType(method);
                var parameterTypes = new[] { typeof(string) }.Concat(method.Parameters.Select(p => p.SoapType)).ToArray();
                var builder = type.DefineMethod(method.Name, MethodAttributes.Public, returnType, parameterTypes);
                builder.SetCustomAttribute(webMethod);
                builder.DefineParameter(1, ParameterAttributes.None, "API_Key");
                for (int i = 0; i < method.Parameters.Count; i++)
                    builder.DefineParameter(i + 2, ParameterAttributes.None, method.Parameters[i].Name);

                var il = builder.GetILGenerator();
                il.Emit(OpCodes.Ldstr, method.Name);
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Ldc_I4, method.Parameters.Count);
                il.Emit(OpCodes.Newarr, typeof(object));
                for (int i = 0; i < method.Parameters.Count; i++)
                {
                    il.Emit(OpCodes.Dup);
                    il.Emit(OpCodes.Ldc_I4, i);
                    il.Emit(OpCodes.Ldarg, (short)(i + 2));
                    if (parameterTypes[i + 1].IsValueType)
                        il.Emit(OpCodes.Box, parameterTypes[i + 1]);
                    il.Emit(OpCodes.Stelem_Ref);
                }

                il.Emit(OpCodes.Call, invoke);
                if (returnType == typeof(void))
                    il.Emit(OpCodes.Pop);
                else if (returnType.IsValueType)
                    il.Emit(OpCodes.Unbox_Any, returnType);
                else
                    il.Emit(OpCodes.Castclass, returnType);
                il.Emit(OpCodes.Ret);
            }

            return type.CreateType();
        }

        private static bool IsSimple(Type type) => SimpleTypes.Contains(Nullable.GetUnderlyingType(type) ?? type);

        private static Type GetSoapReturnType(ApiMethodInfo method)
        {
            var type = method.Method.ReturnType;
            if (type == typeof(void))
                return typeof(void);
            if ((Nullable.GetUnderlyingType(type) ?? type) == typeof(YNIndicator))
                return typeof(string);
            return IsSimple(type) ? type : typeof(DataSet);
        }

        /// <summary>A row, a list of rows or a set of result sets (DB.Outputs), one table for each.</summary>
        private static DataSet ToDataSet(object result)
        {
            var set = new DataSet("Result");
            if (result == null)
                return set;

            var type = result.GetType();
            if (type.IsNested && type.DeclaringType == typeof(Privobex.BuildMaster.Data.DB.Outputs))
            {
                foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).OrderBy(p => p.MetadataToken))
                {
                    var value = property.GetValue(result);
                    if (value is IEnumerable rows && value is not string)
                        AddTable(set, property.Name, GetRowType(property.PropertyType), rows.Cast<object>());
                    else if (value != null)
                        AddTable(set, property.Name, property.PropertyType, new[] { value });
                }
            }
            else if (result is IEnumerable rows)
            {
                AddTable(set, null, GetRowType(type), rows.Cast<object>());
            }
            else
            {
                AddTable(set, null, type, new[] { result });
            }

            return set;
        }

        private static Type GetRowType(Type listType)
            => listType.GetInterfaces().Concat(new[] { listType })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                ?.GetGenericArguments()[0] ?? typeof(object);

        private static void AddTable(DataSet set, string name, Type rowType, IEnumerable<object> rows)
        {
            var properties = rowType.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0).ToArray();
            var table = new DataTable(name ?? rowType.Name);
            foreach (var property in properties)
            {
                var columnType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                table.Columns.Add(property.Name, columnType == typeof(YNIndicator) || !IsSimple(columnType) ? typeof(string) : columnType);
            }

            foreach (var row in rows)
            {
                table.Rows.Add(properties.Select(p => p.GetValue(row) switch
                {
                    null => DBNull.Value,
                    YNIndicator yn => (string)yn,
                    var v when IsSimple(v.GetType()) => v,
                    var v => v.ToString()
                }).ToArray());
            }

            set.Tables.Add(table);
        }
    }
}
