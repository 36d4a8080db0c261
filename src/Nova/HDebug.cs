/*
 * Forwards info and error messages to UnityEngine.Debug from the Nova namespace.
 */
using UnityEngine;

namespace Nova
{
    public class HDebug
    {
        public static void Log(string message)
        {
            Debug.Log(message);
        }

        public static void LogError(string message)
        {
            Debug.LogError(message);
        }
    }
}
