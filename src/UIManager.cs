/*
 * Drives the game's menus and in-game overlays: button handlers switch which panels are active,
 * write progress and settings to ObscuredPrefs, and most end in Reload, which cancels every
 * LeanTween tween and loads the GamePlay scene 0.1 s later. The static fields startCondition,
 * reward and lastAdTime are not tied to the scene, so they keep their values across these reloads.
 * FadeIn and FadeOut tween the main camera's SuperBlur behind overlays; each first cancels the
 * tweens on this object, so a new fade stops the one still running. The win, lose and restart
 * paths update GlobalManager.failsCounter and the stored score.
 */
using UnityEngine;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using UnityEngine.SceneManagement;
using SuperBlur;
using UnityEngine.UI;

/// <summary>
/// Set by OnMainMenu, OnChooseLevel and OnGotIt just before Reload; being held in a static field,
/// it outlives that reload.
/// </summary>
public enum StartCondition
{
	MainMenu,	
	ChooseLevel,	
}

/// <summary>
/// Only SkipLevel and Coins are assigned here, by OnSkipLevel and OnShowRVForCoins.
/// </summary>
public enum RewardType
{
	SkipLevel,
	ExtraScore,
	WheelOfFortune,
	Coins,
	Hints
}


public class UIManager : MonoBehaviour
{
	public static RewardType reward;
    public static StartCondition startCondition;
    public UIMessage message;
	public GameObject hand;

	public GameObject winPanel;
    public GameObject skinsPanel;
	public GameObject inGamePanel;
    public GameObject levelsPanel;
    public GameObject startPanel;
    public GameObject settingsPanel;

    public GameObject replayFinishPanel;
    public GameObject shopPanel;
    public GameObject buttonExtraStar;
	public GameObject buttonNextLevel;
	public GameObject buttonReset;
	public GameObject buttonSkipLevel;
    public GameObject buttonSound;
    public GameObject buttonVibro;

	public GameObject buttonRestart;

	public GameObject buttonTip;

    public GameObject buttonSkins;

    /// <summary>
    /// Time.time of the last moment OnPlay's ad conditions all held; static, so the spacing between
    /// ads holds across scene reloads.
    /// </summary>
    public static float lastAdTime;

    public RectTransform mainPanel;//ui pushed slightly higher on the iphone x
    LevelManager levelManager;
    void Awake()
	{
	  
	}

    void Start ()
    {
        levelManager = GetComponent<LevelManager>();

        FadeOut();
        // Bottom anchor sits 100 px above the safe area, as a fraction of screen height times the
        // canvas scale; e.g. height 2436, safe min y 102, scale 1 gives 202 / 2436 ≈ 0.083.
        mainPanel.anchorMin = new Vector2(
            mainPanel.anchorMin.x,
            (100 + Screen.safeArea.min.y) / Screen.height * mainPanel.GetComponentInParent<Canvas>().scaleFactor);
    }

	public void ShowWinPanel()
	{
		winPanel.SetActive(true);
		inGamePanel.SetActive(false);
		FadeIn();
	}

	void Update()
	{
    // Any press or single touch hides the hint hand, checked every frame.
    if(Input.GetMouseButton(0) || Input.touchCount == 1)
		{
				hand.SetActive(false);
		}
	}

	public void OnPlay()
	{
        ADMETHODS.adlog();
        
        // All five must hold: not first launch, over 120 s since startup, fails a multiple of 3
        // (zero counts), no-ads not bought, and the configured gap in seconds since lastAdTime
        // passed.
        if (ObscuredPrefs.GetBool("firstLaunch") == false
            && Time.time > 120
            && GlobalManager.failsCounter % 3 == 0
            && ObscuredPrefs.GetBool("noads") == false
            && Time.time - lastAdTime > ObscuredPrefs.GetInt("config_timeBetweenAds") ) {// cool time between ads ingame
            lastAdTime = Time.time;
        }
        startPanel.SetActive(false);
        ShowInGamePanel();
    }

    public void OnFirstTouch()
    {
        hand.SetActive(false);
        buttonSkipLevel.SetActive(false);
    }

	public void Lose()
    {
        // Counted before the reload so OnPlay's every-third-fail check sees it.
        GlobalManager.failsCounter++;

        inGamePanel.SetActive(false);
        // Blur starts at 3.5 s and the scene reloads at 5.5 s; a LeanTween.cancelAll before then,
        // as Reload does, drops both calls.
        LeanTween.delayedCall(3.5f, () =>
        {
            FadeIn();
        });
        LeanTween.delayedCall(5.5f, () =>
        {
            Reload();
        });
    }

	public void ShowInGamePanel()
	{
		winPanel.SetActive(false);
		inGamePanel.SetActive(true);
	}

    public void ShowLevelsPanel()
    {
        hand.SetActive(false);
        inGamePanel.SetActive(false);
        winPanel.SetActive(false);
        startPanel.SetActive(false);
        levelsPanel.SetActive(true);
    }

	public void ShowPlace()
	{
		message.Show(PlaceToString(), 1);
	}

    public static string PlaceToString()
    {
        // Only 1, 2 and 3 get their own suffix; any other value, e.g. 4 or 11, gets "th", giving
        // "4th" and "11th".
        string postValue = "th";
        int intPlace = ObscuredPrefs.GetInt("place");
        switch (intPlace)
        {
            case 1: postValue = "st"; break;
            case 2: postValue = "nd"; break;
            case 3: postValue = "rd"; break;
        }
        return intPlace + postValue;
    }

	public void OnSkipLevel()
	{
        reward = RewardType.SkipLevel;
	}
	private void OnRWCompleted(string adUnitId, string label, float amount) 
	{
	}

	public void OnShowRVForCoins(int amount)
	{
		reward = RewardType.Coins;
	}

	/// <summary>
	/// Adds one star to currentScore and keeps the level's best result; reaching 3 swaps the button
	/// for the gold-star show, otherwise the button is re-enabled and stars[1] is shown, e.g. 1 →
	/// 2.
	/// </summary>
	void ProvideExtraStar()
	{
		ObscuredPrefs.SetInt("currentScore", ObscuredPrefs.GetInt("currentScore") + 1);

		if (GlobalManager.GetCurrentLevelResults() < ObscuredPrefs.GetInt("currentScore"))
		{
			GlobalManager.SaveLevelResults(GlobalManager.GetCurrentLevel(), ObscuredPrefs.GetInt("currentScore"));
		}

		Debug.Log("EEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEXtra Star: " + GlobalManager.GetCurrentLevelResults() + "  mmm " + ObscuredPrefs.GetInt("currentScore"));

		if (ObscuredPrefs.GetInt("currentScore") == 3)
		{
			buttonExtraStar.SetActive(false);
			winPanel.GetComponent<UIWinPanel>().Show3StarStuff();
			winPanel.GetComponent<UIWinPanel>().ShowGoldStars();
		}
		else
		{
            GlobalManager.sfx.PlaySound("starArrived");

            buttonExtraStar.GetComponent<Button>().interactable = true;
			winPanel.GetComponent<UIWinPanel>().stars[1].SetActive(true);
		}
	}

	void ProvideHints(int hints)
	{
        ObscuredPrefs.SetInt("hints", ObscuredPrefs.GetInt("hints") + hints);
        // Updates the hint count on the tip button of the UIManager found through
        // GlobalManager.levelManager.
        GlobalManager.levelManager.GetComponent<UIManager>().buttonTip.GetComponentInChildren<Text>().text = ObscuredPrefs.GetInt("hints") + "";
    }

    public void OnMainMenu()
	{
        startCondition = StartCondition.MainMenu;
		Reload();
	}

	public void OnNextLevel()
	{
		// Leaves startCondition as it was, so the reload keeps the last start mode.
		GlobalManager.failsCounter = 0;

		ObscuredPrefs.SetInt("level", ObscuredPrefs.GetInt("level") + 1);
		Reload();
	}

    public void OnChooseLevel(int level)
    {
        startCondition = StartCondition.ChooseLevel;
        GlobalManager.failsCounter = 0;
		ObscuredPrefs.SetInt("level", level);
        Reload();
    }

	public void OnRestartLevel()
	{
        GlobalManager.failsCounter++;
        // Blocks more taps on the button while the reload is pending, so fails are not counted
        // twice.
        buttonRestart.GetComponent<Button>().interactable = false;
        GetComponent<LevelManager>().OnGameEnded(false);
		Reload();
	}

	public void OnGotIt()
	{
        startCondition = StartCondition.ChooseLevel;
		Reload();
	}

	public void Reload()
	{
        // Stops coroutines on this component only; tweens are cleared globally, then again just
        // before the load, so none started during the 0.1 s delay runs into the new scene.
        StopAllCoroutines();
        LeanTween.cancelAll();
        LeanTween.delayedCall(.1f, () =>
             {
                 LeanTween.cancelAll();
                 SceneManager.LoadScene("GamePlay");
             });
	}

	public void OnSettings()
	{
		hand.SetActive(false);
		settingsPanel.SetActive(true);
		// The sound button follows the live listener volume, the vibration button the inverse of
		// noVibro.
		buttonSound.GetComponentInChildren<ButtonAvailSwitcher>().Activate(AudioListener.volume > 0);
		buttonVibro.GetComponentInChildren<ButtonAvailSwitcher>().Activate(!ObscuredPrefs.GetBool("noVibro"));
        startPanel.SetActive(false);
        inGamePanel.SetActive(false);
    }

	public void OnBack()
	{
        hand.SetActive(true);
        settingsPanel.SetActive(false);
        startPanel.SetActive(true);
    }

	public void OnSound()
	{
		// Toggles on the saved "vol" value, not the live volume; the 1 s tween ignores timeScale,
		// so it still runs while FadeIn has the game paused.
		if (ObscuredPrefs.GetFloat("vol") == 1)
		{
			LeanTween.value(AudioListener.volume, 0, 1).setOnUpdate((float val) =>
			{
				AudioListener.volume = val;
			}).setIgnoreTimeScale(true);
			buttonSound.GetComponentInChildren<ButtonAvailSwitcher>().Activate(false);
			ObscuredPrefs.SetFloat("vol", 0);
		}
		else
		{
			LeanTween.value(AudioListener.volume, 1, 1).setOnUpdate((float val) =>
			{
				AudioListener.volume = val;
			}).setIgnoreTimeScale(true);

			buttonSound.GetComponentInChildren<ButtonAvailSwitcher>().Activate(true);
			ObscuredPrefs.SetFloat("vol", 1);
		}
	}

	public void OnVibro()
	{
		ObscuredPrefs.SetBool("noVibro", !ObscuredPrefs.GetBool("noVibro") );
        buttonVibro.GetComponentInChildren<ButtonAvailSwitcher>().Activate(!ObscuredPrefs.GetBool("noVibro"));
    }

    public void OnControls()
    {

    }

	public void OnResetProgress()
	{
		ObscuredPrefs.SetInt("level", 1);
		Reload();
	}

	public void OnSetMaxLevel()
	{
		ObscuredPrefs.SetInt("level", 80);
		Reload();
	}

	public void OnGDPRPrefs()
	{
	}

    /// <summary>
    /// A duration of 0 sets alpha at once; otherwise each Text and Image tweens from its own alpha,
    /// with the tweens bound to go so cancelling go stops them. Inactive children are skipped.
    /// </summary>
    public static void FadeGO(GameObject go, float alpha, float duration)
    {
        foreach (var item in go.GetComponentsInChildren<Text>())
        {
            if (duration == 0)
            {
                item.color = new Color(item.color.r, item.color.g, item.color.b, alpha);
            }
            else
            {
                LeanTween.value(go, item.color.a, alpha, duration).setOnUpdate((float val) =>
                {
                    item.color = new Color(item.color.r, item.color.g, item.color.b, val);
                });
            }
        }
        foreach (var img in go.GetComponentsInChildren<Image>())
        {
            if (duration == 0)
            {
                img.color = new Color(img.color.r, img.color.g, img.color.b, alpha);
            }
            else
            {
                LeanTween.value(go, img.color.a, alpha, duration).setOnUpdate((float val) =>
                {
                    img.color = new Color(img.color.r, img.color.g, img.color.b, val);
                });
            }
        }
    }

    /// <summary>
    /// Blurs from 0 to 1 over 0.5 s; with pause set, time stops only once the blur finishes.
    /// </summary>
    public void FadeIn(bool pause = false, Camera cam = null)
	{
        cam = cam == null ? Camera.main : cam;

        LeanTween.cancel(gameObject);
		cam.GetComponent<SuperBlur.SuperBlur>().enabled = true;
		LeanTween.value(gameObject, 0, 1, .5f).setOnUpdate((float val) =>
		{
			cam.GetComponent<SuperBlur.SuperBlur>().interpolation = val;
		}).setOnComplete(() =>
		{
			if (pause) Time.timeScale = 0;
        });
    }
    public void FadeOut(Camera cam=null)
	{
        cam = cam == null ? Camera.main : cam;
        // Resets any pause from FadeIn(true) before unblurring, from the current blur level down
        // to 0, then turns the effect off.
        Time.timeScale = 1;
		LeanTween.cancel(gameObject);
		cam.GetComponent<SuperBlur.SuperBlur>().enabled = true;
		LeanTween.value(gameObject, cam.GetComponent<SuperBlur.SuperBlur>().interpolation, 0, .5f).setOnUpdate((float val) =>
		{
			cam.GetComponent<SuperBlur.SuperBlur>().interpolation = val;
		}).setOnComplete(() =>
		{
			cam.GetComponent<SuperBlur.SuperBlur>().enabled = false;
		});
	}
	public void OnBuyNoAds()
	{
	}

	public void OnMoPubInitialized()
	{
	}

	private void OnRewardedVideoClosedEvent(string adUnitId)
	{
	}

	void OnRWLoaded(string adUnitId)
	{
		// A loaded rewarded video makes the extra-star button usable again.
		buttonExtraStar.GetComponent<Button>().interactable = true;
	}
	void OnRWClosed(string adUnitId)
	{
		Debug.Log("####################### RW closed");
	}
	void OnFSClosed(string adUnitId)
	{
		Debug.Log("####################### FS closed");
	}

}
