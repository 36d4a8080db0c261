// Stand-in for the Unity engine (not the engine itself): preferences kept in memory for the run.
using System.Collections.Generic;

namespace UnityEngine
{
    public class PlayerPrefs
    {
        private static Dictionary<string, int> ints = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue)
        {
            lock (ints)
            {
                return ints.TryGetValue(key, out int value) ? value : defaultValue;
            }
        }

        public static void SetInt(string key, int value)
        {
            lock (ints)
            {
                ints[key] = value;
            }
        }
    }
}
