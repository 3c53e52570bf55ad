using UnityEngine;

/// <summary>
/// Return opens scene index 2 through the loading screen; Escape quits the application.
/// </summary>
public class MainMenu : MonoBehaviour {
    // Start is called before the first frame update
    void Start() {
        FindObjectOfType<AudioController>().PlayMusic(MusicType.Menu);
    }

    // Update is called once per frame
    void Update() {
        if (Input.GetKeyDown(KeyCode.Return)) {
            LoadingScreenManager.LoadScene(2);
        } else if (Input.GetKeyDown(KeyCode.Escape)) {
            Application.Quit();
        }
    }
}
