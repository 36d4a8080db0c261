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

        public string GetRes(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            foreach (string dep in metMap.Keys)
            {
                foreach (string info in metMap[dep])
                {
                    if (info == name)
                    {
                        return dep;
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
            return metMap.ContainsKey(res);
        }

        public void Parse(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }
            string[] ss = data.Split(new char[] { '\n' });
            if (ss == null || ss.Length == 0)
            {
                return;
            }
            foreach (string line in ss)
            {
                string[] sk = line.Split(new char[] { ':' });
                if (sk == null || sk.Length != 2)
                {
                    continue;
                }
                string bundle = sk[0].Trim();
                string dep = sk[1].Trim();
                if (string.IsNullOrEmpty(bundle) || string.IsNullOrEmpty(dep))
                {
                    continue;
                }
                if (metMap.ContainsKey(bundle))
                {
                    Debug.LogWarning("duplicate bundle dep: " + bundle);
                    continue;
                }
                string[] ab = dep.Split(new char[] { '|' });
                if (ab == null || ab.Length == 0)
                {
                    continue;
                }
                List<string> rr = new List<string>();
                foreach (string ss2 in ab)
                {
                    if (string.IsNullOrEmpty(ss2))
                    {
                        continue;
                    }
                    rr.Add(ss2.Trim());
                }

                metMap.Add(bundle, rr.ToArray());
            }
        }
    }
}
