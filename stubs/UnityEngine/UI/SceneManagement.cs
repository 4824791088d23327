// Stand-in for UnityEngine.SceneManagement: the stand-in engine holds one scene, named by the host.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal string sceneName;
        public string name => sceneName;
        public int buildIndex => 0;
        public bool isLoaded => true;
        public bool IsValid() => sceneName != null;
    }

    public static class SceneManager
    {
        public static string ActiveSceneName = "Main";
        public static int sceneCount => 1;
        public static Scene GetActiveScene() => new Scene { sceneName = ActiveSceneName };
    }
}
