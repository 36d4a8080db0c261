/*
 * Maps each bundle to the names of its dependencies, filled by Register or by Parse from
 * "bundle:dep1|dep2" lines. The first entry for a bundle wins, and later duplicates are skipped
 * with a warning. GetRes searches the other way, from a dependency name to a bundle that lists it,
 * while HasRes tests bundle names only. Clear empties the map so it can be refilled.
 */
using UnityEngine;
using System.Collections.Generic;
namespace Nova.Resource
{
    public class ResMetMap
    {
        protected Dictionary<string, string[]> metMap = new Dictionary<string, string[]>();

        public void Start()
        {
        }

        public void Clear()
        {
            metMap.Clear();
        }

        /// <summary>
        /// Entries with an empty bundle name or no dependencies are ignored without a warning.
        /// </summary>
        public void Register(string bundle, string[] deps)
        {
            if (string.IsNullOrEmpty(bundle) || deps == null || deps.Length == 0)
            {
                return;
            }
            if (metMap.ContainsKey(bundle))
            {
                Debug.LogWarning("duplicate: " + bundle);
                return;
            }
            metMap.Add(bundle, deps);
        }

        /// <summary>
        /// Scans every bundle's list, so the cost grows with the total number of dependencies. If
        /// several bundles list the name, the one returned depends on dictionary enumeration order.
        /// </summary>
        public string GetRes(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            foreach (string bundle in metMap.Keys)
            {
                foreach (string dep in metMap[bundle])
                {
                    if (dep == name)
                    {
                        return bundle;
                    }
                }
            }
            return null;
        }

        public bool HasRes(string res)
        {
            if (string.IsNullOrEmpty(res))
            {
                return false;
            }
            // Despite its parameter name, this matches bundle keys, not dependency names.
            return metMap.ContainsKey(res);
        }

        public void Parse(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }
            string[] lines = data.Split(new char[] { '\n' });
            if (lines == null || lines.Length == 0)
            {
                return;
            }
            foreach (string line in lines)
            {
                // Exactly one colon is required. "ui_main: common|font " gives bundle "ui_main"
                // and the dependencies "common" and "font".
                string[] fields = line.Split(new char[] { ':' });
                if (fields == null || fields.Length != 2)
                {
                    continue;
                }
                string bundle = fields[0].Trim();
                string deps = fields[1].Trim();
                if (string.IsNullOrEmpty(bundle) || string.IsNullOrEmpty(deps))
                {
                    continue;
                }
                if (metMap.ContainsKey(bundle))
                {
                    Debug.LogWarning("duplicate bundle dep: " + bundle);
                    continue;
                }
                string[] depNames = deps.Split(new char[] { '|' });
                if (depNames == null || depNames.Length == 0)
                {
                    continue;
                }
                List<string> depList = new List<string>();
                foreach (string depName in depNames)
                {
                    // Empty pieces such as the one between "a||b" are dropped before trimming.
                    if (string.IsNullOrEmpty(depName))
                    {
                        continue;
                    }
                    depList.Add(depName.Trim());
                }

                metMap.Add(bundle, depList.ToArray());
            }
        }
    }
}
