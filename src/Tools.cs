/*
 * Declares Tools, an internal class with no members, in the X3 namespace.
 */
namespace X3
{
    internal class Tools
    {
    }
}
