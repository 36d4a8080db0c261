using System;

namespace Nova
{
    /// <summary>
    /// The game's clock: the engine's frame time, and the tick time that ResLoader.GetStorage
    /// compares with now.
    /// </summary>
    public class Time
    {
        public static DateTime _tickTimes;

        public static float deltaTime
        {
            get { return UnityEngine.Time.deltaTime; }
        }
    }
}
