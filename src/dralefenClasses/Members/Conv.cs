/*
 * Declares conventionType, a public class with no members.
 */
namespace EvraNix.Members
{
    public class conventionType
    {
    }
}
