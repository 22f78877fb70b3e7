using System;

namespace Privobex.BuildMaster.Web.Security
{
    /// <summary>Marks a method that checks its own privileges, so the request pipeline does not check the type's task for it.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    internal sealed class ForceManualTaskValidationAttribute : Attribute
    {
    }
}
