/*
 * Loads, merges and saves a key-to-value text index, one entry per line, split at the first
 * separator. Subclasses change only the separator, which Load and Save share.
 */
using System.Collections.Generic;
using System.IO;

namespace Nova.Resource
{
    /// <summary>
    /// An index file of key:value lines, kept in file order.
    /// </summary>
    public class ResAssetMapFile
    {
        protected Dictionary<string, string> lines = new Dictionary<string, string>();

        protected virtual char Separator
        {
            get { return ':'; }
        }

        public bool Load(string filePath)
        {
            // A missing file returns false. Load adds to the entries already held instead of
            // clearing them.
            if (!File.Exists(filePath))
            {
                return false;
            }
            // Lines with no separator or a blank key are skipped, and a repeated key keeps its
            // last value. Example: "a:b:c" gives key a and value b:c.
            foreach (string line in File.ReadAllLines(filePath))
            {
                string[] kv = line.Trim().Split(new char[] { Separator }, 2);
                if (kv.Length == 2 && kv[0].Trim().Length > 0)
                {
                    lines[kv[0].Trim()] = kv[1].Trim();
                }
            }
            return true;
        }

        public bool Save(string filePath)
        {
            List<string> text = new List<string>();
            foreach (KeyValuePair<string, string> kv in lines)
            {
                text.Add(kv.Key + Separator + kv.Value);
            }
            File.WriteAllLines(filePath, text);
            return true;
        }

        /// <summary>
        /// Adds the other file's entries. With replace, they also replace entries with the same key.
        /// </summary>
        public void MergeWith(ResAssetMapFile other, bool replace)
        {
            foreach (KeyValuePair<string, string> kv in other.lines)
            {
                if (replace || !lines.ContainsKey(kv.Key))
                {
                    lines[kv.Key] = kv.Value;
                }
            }
        }
    }
}
