/*
 * Five shapes an API method's result can take, from Void to an OutParameter.
 */
using System;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api
{
    internal enum ApiMethodReturnType
    {
        Void,
        Row,
        Table,
        Set,
        OutParameter
    }
}
