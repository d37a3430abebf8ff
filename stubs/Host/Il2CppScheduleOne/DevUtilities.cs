// Stand-in for the game's singleton bases (Il2CppScheduleOne.DevUtilities): one live instance per type,
// set when the component wakes (or by the start program through the setter), gone when destroyed.
using UnityEngine;

namespace Il2CppScheduleOne.DevUtilities
{
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;
        public static T Instance { get => instance != null ? instance : null; set => instance = value; }
        public static bool InstanceExists => instance != null;
        protected virtual void Awake() { if (instance == null) instance = this as T; }
        protected virtual void OnDestroy() { if ((object)instance == this) instance = null; }
    }

    // Components on the local player (camera, movement, inventory, phone apps).
    public abstract class PlayerSingleton<T> : Singleton<T> where T : MonoBehaviour { }

    // Managers whose state the server owns (money, clock, rank); one process here, so the same as Singleton.
    public abstract class NetworkSingleton<T> : Singleton<T> where T : MonoBehaviour { }
}
