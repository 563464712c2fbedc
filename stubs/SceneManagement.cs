// Stand-in for the engine's scene manager (UnityEngine.SceneManagement): scenes are numbered in the order
// they are first loaded; a load happens at the end of the frame, and sceneLoaded lets the host build it.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
        public string name;
    }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        static readonly List<string> names = new List<string>();
        static Scene active;
        static string requested;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        public static void LoadScene(int sceneBuildIndex) => requested = names[sceneBuildIndex];

        public static void LoadScene(string sceneName) => requested = sceneName;

        internal static void Load()
        {
            if (requested == null)
            {
                return;
            }
            Engine.Unload();
            if (!names.Contains(requested))
            {
                names.Add(requested);
            }
            active = new Scene { buildIndex = names.IndexOf(requested), name = requested };
            requested = null;
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}
