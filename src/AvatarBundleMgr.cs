namespace Nova.Resource
{
    /// <summary>
    /// Ticked by ResMgr; nothing in the resource layer asks it for avatars.
    /// </summary>
    public class AvatarBundleMgr
    {
        private ResMgr resMgr;

        public AvatarBundleMgr(ResMgr resMgr)
        {
            this.resMgr = resMgr;
        }

        public void Start()
        {
        }

        public void Update()
        {
        }

        public void Shutdown()
        {
        }
    }
}
