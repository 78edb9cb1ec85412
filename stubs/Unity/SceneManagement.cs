// Stand-in for the Unity engine: the active scene, which the host lists and reloads.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public GameObject[] GetRootGameObjects() =>
            Object.live.OfType<GameObject>().Where(g => !g.destroyed && g.transform.parent == null).ToArray();
    }

    public static class SceneManager
    {
        static string active = "";
        public static Scene GetActiveScene() => new Scene { name = active };
        /// <summary>Unloads every root object not kept with DontDestroyOnLoad, then names the new scene.</summary>
        public static void LoadScene(string sceneName) { Engine.Unload(); active = sceneName; }
    }
}
