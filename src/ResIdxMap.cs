/*
 * Keeps a lookup from resource name to the bundle that holds it, filled one entry at a time by
 * Register or in bulk by Parse from "res:bundle" text lines. The first mapping for a name wins:
 * Register skips a name already present with a warning, and Parse skips it silently. Lookups work
 * by resource name (GetBundle, HasRes) or by scanning all bundle values (HasBundle). Clear empties
 * the map so it can be refilled.
 */
using UnityEngine;
using System.Collections.Generic;


namespace Nova.Resource
{
    public class ResIdxMap
    {
        /// <summary>
        /// The key is the resource name and the value is the bundle name. Neither is ever null or
        /// empty, because both insert paths reject such values.
        /// </summary>
        private Dictionary<string, string> bundleMap = new Dictionary<string, string>();

        public void Start()
        {
        }

        public void Clear()
        {
            bundleMap.Clear();
        }

        public void Register(string res, string bundle)
        {
            if (res == null || res == string.Empty)
            {
                Debug.LogWarning("register res bundle, res name is illegal");
                return;
            }
            if (bundle == null || bundle == string.Empty)
            {
                Debug.LogWarning("register res bundle, bundle name is illegal");
                return;
            }
            if (bundleMap.ContainsKey(res))
            {
                Debug.LogWarning("register res bundle idx duplicated: " + res + ":" + bundle);
                return;
            }
            bundleMap.Add(res, bundle);
        }

        /// <summary>
        /// Returns null, with a warning, for an empty name or an unknown one, so callers must check
        /// for null.
        /// </summary>
        public string GetBundle(string res)
        {
            if (string.IsNullOrEmpty(res))
            {
                Debug.LogWarning("GetBundle res is null = " + res);
                return null;
            }
            if (!bundleMap.ContainsKey(res))
            {
                Debug.LogWarning("bundleMap not contain key " + res);
                return null;
            }
            return bundleMap[res];
        }

        /// <summary>
        /// Reads only the last character of the name: "hero_1" gives true and "hero_0" gives false.
        /// An empty or null name throws here.
        /// </summary>
        public bool IsUnloadOnSwitchScene(string name)
        {
            return name.Substring(name.Length - 1, 1) == "1";
        }

        public bool HasRes(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            return bundleMap.ContainsKey(name);
        }

        /// <summary>
        /// ContainsValue walks every entry, so the cost grows with the size of the map.
        /// </summary>
        public bool HasBundle(string bundle)
        {
            if (string.IsNullOrEmpty(bundle))
            {
                return false;
            }
            return bundleMap.ContainsValue(bundle);
        }

        public void Parse(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }
            // Lines end at '\n'. A trailing '\r' from Windows line ends is removed by the Trim
            // calls below.
            string[] lines = data.Split(new char[] { '\n' });
            if (lines == null || lines.Length == 0)
            {
                return;
            }
            foreach (string line in lines)
            {
                string[] fields = line.Split(new char[] { ':' });
                // Exactly one colon is required. "ui/main.prefab:ui_common" gives res
                // "ui/main.prefab" and bundle "ui_common", while "a:b:c" or a line without a colon
                // is skipped.
                if (fields == null || fields.Length != 2)
                {
                    continue;
                }
                string res = fields[0].Trim();
                string bundle = fields[1].Trim();
                if (string.IsNullOrEmpty(res) || string.IsNullOrEmpty(bundle))
                {
                    continue;
                }
                if (bundleMap.ContainsKey(res))
                {
                    continue;
                }
                bundleMap.Add(res, bundle);
            }
        }
    }
}
