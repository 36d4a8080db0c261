// Stand-in for the Unity engine (not the engine itself): no scene is built, the load only logs.
namespace UnityEngine.SceneManagement
{
    public class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            Debug.Log("load scene " + sceneName + " " + mode);
            return new AsyncOperation();
        }
    }
}
