namespace Nova.Resource
{
    /// <summary>
    /// args holds {scene name, 0} once the scene is loaded, {bundle name, errno} on failure.
    /// </summary>
    public delegate void SceneLoadListener(object[] args);
}
