/*
 * Reads a comma-separated list file and keeps the first field of each line as a bundle name, so
 * callers can ask whether a bundle belongs to that list.
 */
using System.Collections.Generic;
using System.IO;

namespace Nova.Resource
{
    public class ResPckInfo
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private List<string> _bundles = new List<string>();

        /// <summary>
        /// 配置文件格式Name,Size,Md5
        /// </summary>
        public bool Load(string filePath)
        {
            // A missing file throws from the StreamReader constructor instead of returning false.
            using (StreamReader reader = new StreamReader(filePath))
            {
                if (reader == null)
                    return false;
                string line = "";
                // Names are appended to whatever earlier Load calls left and duplicates are kept,
                // so call Clear first to replace the list.
                while ((line = reader.ReadLine()) != null)
                {
                    string[] des = line.Trim().Split(',');
                    // Lines with fewer than three fields are skipped; a blank line splits into one
                    // field, so it is skipped too.
                    if (des.Length < 3)
                        continue;
                    string name = des[0].Trim();
                    _bundles.Add(name);
                }
            }
            return true;
        }

        public void Clear()
        {
            _bundles.Clear();
        }
        /// <summary>
        /// Linear, case-sensitive search over the loaded names.
        /// </summary>
        public bool Contains(string bundle)
        {
            return _bundles.Contains(bundle);
        }
    }
}
