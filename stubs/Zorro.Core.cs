// Stand-in for the game's Zorro.Core library: a behaviour of which the scene holds one.
using UnityEngine;

namespace Zorro.Core
{
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        public static T Instance { get; private set; }

        protected Singleton() { Instance = (T)this; }
    }
}
