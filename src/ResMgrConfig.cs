/*
 * Carries the loader settings and four index file paths into ResMgr.Start; an empty path is
 * skipped.
 */
namespace Nova.Resource
{
    public class ResMgrConfig
    {
        public ResLoaderConfig loaderConf = new ResLoaderConfig();
        public string asset_map_file = "";
        public string bundle_map_file = "";
        public string bundle_met_file = "";
        public string atlas_met_file = "";
    }
}
