/*
 * Refreshes the stored coin count each time the start panel is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
public class UIStartPanel : MonoBehaviour
{
    public Text coinsText;
    void OnEnable()
    {
        coinsText.text = ObscuredPrefs.GetInt("coins") + "";
    }

    private void OnDisable()
    {
    
    }
 

}
