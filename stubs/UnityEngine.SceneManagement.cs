// Stand-in for Unity's UnityEngine.SceneManagement (not Unity itself): a load takes effect at the end
// of the frame, and the host builds the scene; the build list is the one given to Engine.Start.
using System;

namespace UnityEngine.SceneManagement
{
    public readonly record struct Scene(string name, int buildIndex);

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => LoadScene(Array.IndexOf(Engine.buildList, sceneName));

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Engine.buildList.Length)
                Debug.Log("Scene " + sceneBuildIndex + " couldn't be loaded: it is not in the build list");
            else
                Engine.pendingScene = sceneBuildIndex;
        }

        public static Scene GetActiveScene() => Engine.activeScene;
    }
}
