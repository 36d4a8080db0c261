/*
 * Reports whether the app runs on a mobile platform, read from Application.
 */
using UnityEngine;

namespace Nova
{
    public class Util
    {
        public static bool isMobilePlatform()
        {
            return Application.isMobilePlatform;
        }
    }
}
