using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

//Used to show information about the current level and progress
public class UIInGamePanel : MonoBehaviour {

    public Text textLevel;                  // Current level
    public ProgressBar pBar;                   // Player's progress bar

    /// <summary>
    /// Shows the current level each time the panel is enabled.
    /// </summary>
    void OnEnable() {
        textLevel.text = GlobalManager.GetCurrentLevel() + "";
    }

    void Start() {
    }
}
