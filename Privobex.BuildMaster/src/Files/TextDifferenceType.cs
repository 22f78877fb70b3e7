/*
 * Three kinds of text difference: deleted, inserted and unchanged.
 */
namespace Privobex.BuildMaster.Files;

public enum TextDifferenceType
{
    Delete,
    Insert,
    Equal
}
