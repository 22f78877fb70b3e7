/*
 * Declares an empty internal class with no members or behavior.
 */
using System.Xml.Serialization;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Plans
{
    internal class PlanLoadResults
    {
    }
}
