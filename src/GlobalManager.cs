/*
 * Keeps one persistent manager object that holds game-wide settings and progress in ObscuredPrefs.
 * GetInstance creates it on first use from a Resources prefab. Awake seeds default tuning values
 * once, and Start initializes GameAnalytics and fetches a remote JSON config whose values
 * overwrite those prefs and make the registered LevelManager rerun Init. Per-level results live in
 * one saved string, one digit per level index, written by SaveLevelResults and read by
 * GetLevelResults. The saved current level also picks one of three visual styles through
 * GetLevelStyle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.Purchasing;


using SimpleJSON;

using GameAnalyticsSDK;
using CodeStage.AntiCheat.ObscuredTypes;

public class GlobalManager : MonoBehaviour {
    public const string gameTitle = "Axe Climber";
    public const string gameTag = "#AxeClimber";

    public const string adUnitRW = "YOUR_REWARDED_AD_UNIT_ID";
    public const string adUnitFS = "YOUR_FULLSCREEN_AD_UNIT_ID";
    public const string adUnitBanner = "YOUR_BANNER_AD_UNIT_ID";

    public static int lastLevel = 0;

    public const bool slugAsMesh = false;

    public const string gameLink = "http://renvorix.com";

    public const string leaderboardId = "YOUR_LEADERBOARD_ID";

    private static GlobalManager instance;
    /// <summary>
    /// First call sets the saved volume to 0 if none is saved yet, forces level to at least 1 and
    /// counts the LevelN resources; later calls only return the instance.
    /// </summary>
    public static GlobalManager GetInstance() {
        if (!instance) {
            if (!ObscuredPrefs.HasKey("vol"))
                ObscuredPrefs.SetFloat("vol", 0);
            // Set only when the instance is first created, so later scene loads that call
            // GetInstance again don't reset the start condition.
            UIManager.startCondition = StartCondition.MainMenu;
            Application.targetFrameRate = 60;
            if (ObscuredPrefs.GetInt("level") < 1)
                ObscuredPrefs.SetInt("level", 1);
            Debug.Log("creating singleton instance____________++++++");
            // Instantiate runs this object's Awake at once, so the first-launch defaults are
            // written here, before lastLevel is recounted below.
            instance = (Instantiate(Resources.Load("GlobalManager", typeof(GlobalManager))) as GlobalManager);
            // Keeps the manager alive across scene loads, and instance stays set, so later calls
            // skip this whole block.
            DontDestroyOnLoad(instance);

            Resources.Load("Level1");
            
            lastLevel = 0;

            // Loads Level0, Level1 and so on until one is missing, then steps back one; e.g.
            // Level0 to Level5 present leaves the counter at 6, then 5.
            while (Resources.Load("Level" + lastLevel)) {
                lastLevel++;
            }
            lastLevel--;
        }

        return instance;
    }

    public static int roundCounter, failsCounter;

    public static LevelManager levelManager;

    void Awake() {
        // firstLaunch is cleared on every Awake and set back to true only in the block below, so
        // it is true only in the run that first initializes the config keys.
        ObscuredPrefs.SetBool("firstLaunch", false);

        if (!ObscuredPrefs.GetBool("config_initialized")) {
            ObscuredPrefs.SetBool("config_initialized", true);
            ObscuredPrefs.SetBool("firstLaunch", true);
            ObscuredPrefs.SetFloat("config_maxTorque", 23000);
            ObscuredPrefs.SetFloat("config_acceleration", 1000f);
            ObscuredPrefs.SetBool("config_spin", true);
            ObscuredPrefs.SetBool("config_autoSpin", false);
            ObscuredPrefs.SetInt("config_timeBetweenAds", 45);
            ObscuredPrefs.SetBool("config_bike", false);
            // With no saved string yet, SaveLevelResults first builds the default one, then writes
            // 9 into slot 1.
            SaveLevelResults(1, 9);

        }

    }

    IEnumerator WaitForRequest(WWW www) {
        // The download began when the WWW was constructed in Start; this only waits for it and
        // applies the result.
        yield return www;

        // check for errors
        Debug.Log("conf Received " + www.error);
        // On error the prefs keep their earlier values, either Awake's defaults or those from a
        // previous fetch.
        if (www.error == null) {
            var Data = JSON.Parse(www.text);
            ObscuredPrefs.SetInt("config_timeBetweenAds", Data["timeBetweenAds"].AsInt);
            ObscuredPrefs.SetFloat("config_maxTorque", Data["maxTorque"].AsFloat);
            ObscuredPrefs.SetFloat("config_acceleration", Data["acceleration"].AsFloat);
            ObscuredPrefs.SetBool("config_bike", Data["bike"].AsBool);
            ObscuredPrefs.SetBool("config_spin", Data["spin"].AsBool);
            ObscuredPrefs.SetBool("config_autoSpin", Data["autoSpin"].AsBool);
            ObscuredPrefs.SetBool("config_touchInAirToSpin", Data["touchInAirToSpin"].AsBool);
                                  
            // Init runs again with the new values.
            levelManager.Init();
        } else {
            Debug.Log("Remote config receive error: " + www.error);
        }
    }

    public static LevelManager purchaser { get { return null; } }
    
    void OnApplicationPause(bool pauseStatus) { }

    void Start() {
        GameAnalytics.Initialize();

        Debug.Log("Fetch Config");
        WWW www = new WWW("http://renvorix.com/gameConfigs/RC2Config.json");
        StartCoroutine(WaitForRequest(www));
        
        Debug.Log("GlobalManager START");
        Application.targetFrameRate = 60;
        
        // Volume is restored here only once the hits count is above zero; LevelManager.Awake also
        // applies the saved volume.
        if (ObscuredPrefs.GetInt("hits") > 0) {
            AudioListener.volume = ObscuredPrefs.GetFloat("vol");
        }
    }

    public static SfxModule sfx {
        // Each access goes through GetInstance, so it creates the manager if needed before looking
        // up SfxModule on it.
        get { return GetInstance().GetComponent<SfxModule>(); }
    }

    public static void SaveLevelResults(int level, int value) {
        string levels = ObscuredPrefs.GetString("levels");

        // An empty string, or one shorter than lastLevel, is replaced by the default before
        // editing; e.g. with lastLevel 30 a saved string of 20 characters is discarded.
        if (levels.Length < lastLevel || levels.Length == 0)
            levels = "9000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000";

        // Remove then Insert replaces the single character at index level, which must be below the
        // string length; a value of 10 or more inserts several digits and shifts the later slots.
        levels = levels.Remove(level, 1);
        levels = levels.Insert(level, value.ToString());

        ObscuredPrefs.SetString("levels", levels);
    }

    public static int GetLevelStyle() {
        // GetCurrentLevel()/10 is integer division, so the style changes every ten levels and
        // cycles 0, 1, 2; e.g. level 25 gives 2 % 3 = 2 and level 34 gives 3 % 3 = 0.
        return Mathf.FloorToInt(GetCurrentLevel()/10)%3;
    }

    public static int GetLevelResults(int level) {
        string levels = ObscuredPrefs.GetString("levels");

        if (levels.Length < lastLevel || levels.Length == 0)
            levels = "9000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000";

        int res = 0;
        // Reads a single character, so level must be below the string length; a non-digit
        // character leaves res at 0.
        int.TryParse(levels[level].ToString(), out res);
        return res;
    }

    public static int GetCurrentLevelResults() {
        return GetLevelResults(GetCurrentLevel());
    }

    public static int GetCurrentLevel() {
        return ObscuredPrefs.GetInt("level");
    }

    void OnHideUnity(bool isGameShown) {
    }

    public static float GetIOSVersion() {
        float versionf = -1;
        // Reads the major version after the prefix, so "iPhone OS 12.1" gives 12; if parsing
        // fails TryParse sets the result to 0, not -1.
        float.TryParse((SystemInfo.operatingSystem.Replace("iPhone OS ", "")).Split('.')[0], out versionf);
        return versionf;
    }
}
