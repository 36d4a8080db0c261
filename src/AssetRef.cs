namespace Nova.Resource
{
    /// <summary>
    /// A loaded asset: its name and the object.
    /// </summary>
    public class AssetRef
    {
        public string name;
        public UnityEngine.Object asset;

        public AssetRef(string name, UnityEngine.Object asset)
        {
            this.name = name;
            this.asset = asset;
        }
    }
}
