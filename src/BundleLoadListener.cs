namespace Nova.Resource
{
    /// <summary>
    /// errno is 0 once the bundle is open, else a ResLoadStatus code.
    /// </summary>
    public delegate void BundleLoadListener(string name, int errno);
}
