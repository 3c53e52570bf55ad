using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Every scene change goes through the loading screen (scene 1), which then loads the scene
/// that was asked for.
/// </summary>
public class LoadingScreenManager : MonoBehaviour {
    static int sceneToLoad;

    /// <summary>
    /// Remembers the scene, sets the time scale back to 1 (a loss leaves it at 0) and opens the
    /// loading screen.
    /// </summary>
    public static void LoadScene(int scene) {
        sceneToLoad = scene;
        Time.timeScale = 1f;
        SceneManager.LoadScene(1);
    }

    void Start() {
        SceneManager.LoadScene(sceneToLoad);
    }
}
