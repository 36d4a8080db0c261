namespace Nova.Resource
{
    /// <summary>
    /// The bundle met (or bundle anim) file: bundle:res1|res2 lines.
    /// </summary>
    public class ResBundleMetFile : ResAssetMapFile
    {
    }
}
