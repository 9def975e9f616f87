using UnityEngine.SceneManagement;

/// <summary>
/// The one way scenes change. IsLoading is true from a LoadScene call until the scene has loaded, so
/// callers that check it never start a second load.
/// </summary>
public static class SceneLoader
{
    public static bool IsLoading { get; private set; }

    public static void LoadScene(string sceneName)
    {
        IsLoading = true;
        SceneManager.sceneLoaded -= SceneLoaded;
        SceneManager.sceneLoaded += SceneLoaded;
        SceneManager.LoadScene(sceneName);
    }

    private static void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        SceneManager.sceneLoaded -= SceneLoaded;
        IsLoading = false;
    }
}
