namespace Nova.Resource
{
    /// <summary>
    /// args holds {asset name, AssetRef, 0} on success, {name, null, errno} on failure.
    /// </summary>
    public delegate void AssetLoadListener(object[] args);
}
