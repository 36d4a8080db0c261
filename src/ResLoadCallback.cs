/*
 * Declares a callback given a resource name and its load status.
 */
namespace Nova.Resource
{
    public delegate void ResLoadCallback(string name, ResLoadStatus st);
}
