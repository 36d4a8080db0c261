namespace Nova.Resource
{
    /// <summary>
    /// The bundle map: bundle:dep1|dep2 lines, as ResMetMap reads them.
    /// </summary>
    public class BundleDepMap : ResMetMap
    {
        public string[] GetDeps(string bundle)
        {
            if (string.IsNullOrEmpty(bundle) || !metMap.ContainsKey(bundle))
            {
                return new string[0];
            }
            return metMap[bundle];
        }
    }
}
