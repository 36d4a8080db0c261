using System.IO;

namespace Nova.Resource
{
    /// <summary>
    /// The config index: name,checksum,compressed lines, keyed by name.
    /// </summary>
    public class ResIdxFile : ResAssetMapFile
    {
        public static bool IsUseMD5 = true;

        protected override char Separator
        {
            get { return ','; }
        }

        /// <summary>
        /// True when the index has a line for the file name of filePath.
        /// </summary>
        public bool Contains(string filePath)
        {
            return lines.ContainsKey(Path.GetFileName(filePath));
        }

        public void SetLine(string name, ResIdxLine line)
        {
            lines[name] = line.checksum + "," + line.compressed.ToString().ToLower();
        }
    }
}
