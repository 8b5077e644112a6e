/*
 * Loads scenes behind a screen fade: each method calls FadeController.EnableFade and runs
 * SceneManager.LoadScene in its completion callback. Only the by-name LoadScene stops looping
 * sounds first, and the Async variants load the same way as the plain ones.
 */
using UnityEngine.SceneManagement;

public static class SceneLoader
{
    public static string GetActiveSceneName() => SceneManager.GetActiveScene().name;

    public static void LoadScene(string sceneName)
    {
        Container.Get<AudioController>().StopAllLoopSounds();
        Container.Get<FadeController>().EnableFade(0, () => SceneManager.LoadScene(sceneName));
    }

    public static void LoadScene(int sceneBuildIndex)
    {
        Container.Get<FadeController>().EnableFade(0, () => SceneManager.LoadScene(sceneBuildIndex));
    }

    public static void LoadSceneAsync(int sceneBuildIndex)
    {
        Container.Get<FadeController>().EnableFade(0, () => SceneManager.LoadScene(sceneBuildIndex));
    }

    public static void LoadSceneAsync(string sceneName)
    {
        Container.Get<FadeController>().EnableFade(0, () => SceneManager.LoadScene(sceneName));
    }
}
