// Stand-in for UnityEngine.SceneManagement: loading a scene prints it and makes it the active one.
using System;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static Scene _active;

        public static Scene GetActiveScene() => _active;

        public static void LoadScene(string sceneName)
        {
            _active = new Scene { name = sceneName };
            Console.WriteLine($"[scene] {sceneName} loaded");
        }
    }
}
