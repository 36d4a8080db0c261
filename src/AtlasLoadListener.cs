using System;

namespace Nova.Resource
{
    /// <summary>
    /// Two callbacks for one atlas request, called in order with the sprite name, the sprite and
    /// an errno.
    /// </summary>
    public class AtlasLoadListener
    {
        private Action<string, UnityEngine.Object, int> first;
        private Action<string, UnityEngine.Object, int> second;

        public AtlasLoadListener(Action<string, UnityEngine.Object, int> first, Action<string, UnityEngine.Object, int> second)
        {
            this.first = first;
            this.second = second;
        }

        public void Invoke(string name, UnityEngine.Object asset, int errno)
        {
            first?.Invoke(name, asset, errno);
            second?.Invoke(name, asset, errno);
        }
    }
}
