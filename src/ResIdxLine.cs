namespace Nova.Resource
{
    /// <summary>
    /// One line of the config index: name,checksum,compressed.
    /// </summary>
    public class ResIdxLine
    {
        public string name = "";
        public string checksum = "";
        public bool compressed;
    }
}
