/*
 * Four value shapes a package variable can take.
 */
namespace Privobex.BuildMaster.Packages;

public enum PackageVariableType
{
    Text,
    Boolean,
    List,
    Map
}
