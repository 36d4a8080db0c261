/*
 * Declares an empty resource version type with no members.
 */
namespace Nova.Resource
{
    public class ResVersion
    {
    }
}
