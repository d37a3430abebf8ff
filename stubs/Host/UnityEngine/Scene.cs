// Stand-in for UnityEngine.SceneManagement (Scene, SceneManager) and Resources: one active scene
// whose roots are GameObject's root list; loading another scene destroys the roots not kept by
// DontDestroyOnLoad.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string n) { name = n; }
        public string name { get; }
        public bool IsValid() => name != null;
    }

    public static class SceneManager
    {
        internal static string active = "Menu";
        // Called by the start program to switch scenes.
        public static void LoadScene(string name)
        {
            foreach (var g in GameObject.roots.ToArray()) if (!g.keep) Object.DestroyImmediate(g);
            active = name;
        }
    }
}

namespace UnityEngine
{
    public static class Resources
    {
        // Every live object of the type, inactive ones included.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.live.OfType<T>().Where(o => !o.destroyed).ToArray();
        public static Object[] FindObjectsOfTypeAll(Il2CppSystem.Type type) => Object.live.Where(o => !o.destroyed && type.Managed.IsInstanceOfType(o)).ToArray();
    }
}
