namespace Nova.Resource
{
    /// <summary>
    /// The bundle map file: bundle:dep1|dep2 lines.
    /// </summary>
    public class ResBundleMapFile : ResAssetMapFile
    {
    }
}
