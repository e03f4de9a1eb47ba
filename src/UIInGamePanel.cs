using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

//Used to show information about the current level and progress
public class UIInGamePanel : MonoBehaviour {

    public Text textLevel;                  // Current level
    public ProgressBar pBar;                   // Player's progress bar

    /// <summary>
    /// Start does no setup; textLevel and pBar are never assigned here.
    /// </summary>
    void Start() {
    }
}
