/*
 * Declares a parameterless console action that returns an integer result.
 */
namespace Privobex.ConsoleUtilities
{
    public delegate int ConsoleActionDelegate();
}
