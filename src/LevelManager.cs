/*
 * Runs one play session of a level. Awake registers this object as GlobalManager.levelManager, and
 * Start loads the level prefab and calls Init, which hooks the vehicle's die and flip events and
 * applies the tuning values from prefs; Init runs again when the remote config arrives. Update
 * turns touches into riding input, starts the game on the first tap outside the UI, detects the
 * finish, and shows a slow-motion flip tip at a milestone. gameStarted and gameEnded gate input
 * and make the win or lose path end the session once.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using System.Collections.Generic;
using System.Collections;

using SimpleJSON;

using GameAnalyticsSDK;
using CodeStage.AntiCheat.ObscuredTypes;

public class LevelManager : MonoBehaviour {
    private static LevelManager _instance;
    private UIManager uiManager;

    void Awake() {
        if (ObscuredPrefs.GetInt("level") == 0)
            ObscuredPrefs.SetInt("level", 1);

        // Destroy takes effect later in the frame, so the rest of Awake still runs on a duplicate.
        if (_instance != null && _instance != this) {
            Destroy(gameObject);
        } else {
            _instance = this;
        }

        GlobalManager.GetInstance();
        uiManager = GetComponent<UIManager>();

        Debug.Log("LEVELMANAGER AWAKE !!!!!!!!!!!!!");
        GlobalManager.GetInstance();

        GlobalManager.levelManager = this;
        AudioListener.volume = ObscuredPrefs.GetFloat("vol");
    }

    public enum LevelMode { release, debug };
    public LevelMode levelMode;

    public Offroader bike, offroader;

    public GameObject terrainContainer;
    public TerrainManager terrainManager;

    public bool gameStarted, gameEnded;

    public Level level;
    public GameObject flipTip;
    // Use this for initialization
    void Start() {
        if (GlobalManager.GetCurrentLevel() == 1)
            GameAnalytics.NewDesignEvent("gameFirstLaunch");

        Debug.Log("LEVELMANAGER start");

        Application.targetFrameRate = 60;

        // Debug mode uses the Level already placed in the scene instead of loading one.
        if (levelMode == LevelMode.debug) {
            level = (Level)FindObjectOfType(typeof(Level));
        }
        else {
            // Levels past the last LevelN resource fall back to RandomLevel1 to RandomLevel3,
            // since the integer Range excludes 4.
            if (Resources.Load("Level" + GlobalManager.GetCurrentLevel()))
                level = Instantiate(Resources.Load("Level" + GlobalManager.GetCurrentLevel()) as GameObject).GetComponent<Level>();
            else
                level = Instantiate(Resources.Load("RandomLevel" + Random.Range(1, 4)) as GameObject).GetComponent<Level>();
        }

		Init();
    }

    public void Init() {
        if (ObscuredPrefs.GetBool("config_bike")) {
            offroader.gameObject.SetActive(false);
            bike.gameObject.SetActive(true);
            // After the swap offroader refers to the bike, so the hooks and tuning below apply to
            // it and the camera follows its hull.
            offroader = bike;
            Camera.main.GetComponent<CameraManager>().mainCharacter = offroader.hull.gameObject;
        }

        // Init runs again when the remote config arrives, so each handler is removed before it is
        // added and stays subscribed once.
        offroader.OnDie -= Die;
        offroader.OnDie += Die;
        offroader.OnFlip -= Flip;
        offroader.OnFlip += Flip;
        
        offroader.acceleration = ObscuredPrefs.GetFloat("config_acceleration");
        offroader.maxTorque = ObscuredPrefs.GetFloat("config_maxTorque");

        ProgressBar bar = uiManager.inGamePanel.GetComponent<UIInGamePanel>().pBar;
        bar.finishPos = level.finish.transform.position.x;
        bar.car = offroader.hull.transform;
        ParticleSystem[] ps = offroader.wheels[0].GetComponentsInChildren<ParticleSystem>();
        foreach(ParticleSystem p in ps) {
            var main = p.main;
            // GetLevelStyle only returns 0, 1 or 2, so one case always applies to the dust
            // particle colour.
            switch (GlobalManager.GetLevelStyle()) {
            case 0:
                main.startColor = new Color(0.46f, 0.4f, 0.2f, 0.6f);
                break;
            case 1:
                main.startColor = new Color(0.7f, 0.4f, 0.2f, 0.6f);
                break;
            case 2:
                main.startColor = Color.white;
                break;
            }
        }
    }

    void AddEnemies() {
        for (int i = 1; i <= 3; i++) {
            // Casts down from height 100 at x = 15, 30 and 45 with no layer mask, so the first
            // collider of any kind below is used.
            RaycastHit2D hit = Physics2D.Raycast(new Vector2(i * 15, 100), Vector2.down);
            GameObject enemy = Instantiate(Resources.Load("Enemy") as GameObject);
            enemy.transform.position = hit.point + Vector2.up * 2;
            // Atan2(y, x) minus 90 turns the normal into a Z rotation; a flat normal (0, 1) gives
            // 90 - 90 = 0.
            float ang = Mathf.Atan2(hit.normal.y, hit.normal.x) * 180 / Mathf.PI - 90;
            enemy.transform.eulerAngles = new Vector3(0, 0, ang);
            Debug.Log("GENERATE enemy");
            foreach (MeshRenderer r in enemy.GetComponentsInChildren<MeshRenderer>()) {
                // Reading material gives a per-renderer instance whose name carries the "
                // (Instance)" suffix, which this comparison relies on; enemy i gets material Car1
                // to Car3.
                if(r.material.name == "Car (Instance)") r.material = Resources.Load("Car" + i) as Material;
            }
        }
    }

    void OnGameStarted() {
        gameStarted = true;
        uiManager.OnPlay();
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, GlobalManager.GetCurrentLevel().ToString());
    }

    public void OnGameEnded(bool completed = false) {
        if (completed)
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, GlobalManager.GetCurrentLevel().ToString());
        else
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, GlobalManager.GetCurrentLevel().ToString());
    }


    private void Flip(bool backflip = false, int count = 1) {
        string text = backflip ? "Backflip!" : "Flip!";
        // A double flip reads "2x" on one line and the text with an extra "!" on the next, and
        // shows for 3 seconds instead of 1.5.
        if (count == 2) text = "2x\n" + text + "!";
        uiManager.message.Show(text, count, 1.5f * count, 66);
        ObscuredPrefs.SetBool("flipDone", true);
        // Haptic loops 5 times its argument, so one flip gives 15 pulses 0.03 s apart, about 0.45
        // s.
        StartCoroutine("Haptic", 3 * count);
    }

    IEnumerator Haptic(int count) {
        for(int i = 0; i < 5 * count; i++) {
            if(!ObscuredPrefs.GetBool("noVibro"))
                iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.ImpactHeavy);
            // WaitForSeconds uses scaled time, so the pulses slow down while the flip tip has time
            // nearly stopped.
            yield return new WaitForSeconds(0.03f);
        }
    }

    private void Die() {
        // Guards against repeated OnDie events, and against dying after the finish has already set
        // gameEnded.
        if (!gameEnded) {
            gameEnded = true;
            uiManager.Lose();
            OnGameEnded(false);
        }
    }
    private bool tappedOnUI;
    void Update() {
        if (!gameEnded) {
            if (Input.GetMouseButtonDown(0)) {
                // Decided on press and kept for the whole hold, so a touch that starts on a button
                // never drives the vehicle.
                tappedOnUI = HasObjectsUnderPointer(Input.mousePosition);
                if (!gameStarted && !tappedOnUI) {
                    OnGameStarted();
                }

                // 0.001 is where ShowFlipTip's time-scale tween ends, so a tap at that point
                // dismisses the tip.
                if(Time.timeScale <= 0.001f && flipTip.activeSelf) {
                    HideFlipTip();
                }
            }

            offroader.Ride(Input.GetMouseButton(0) && !tappedOnUI && gameStarted);

            // Setting gameEnded here stops Update's whole body, so this win block runs only once.
            if (offroader.hull.transform.position.x > level.finish.transform.position.x) {
                // Cancels running tweens, including a flip-tip time-scale tween, before the 2 s
                // win delay starts.
                LeanTween.cancelAll();
                offroader.StartDragSound();
                Instantiate(Resources.Load("confetti") as GameObject).transform.position = level.finish.transform.position;               
                gameEnded = true;
                uiManager.inGamePanel.SetActive(false);
                LeanTween.delayedCall(2f, () => {
                    OnGameEnded(true);
                    uiManager.ShowWinPanel();
                });
            }

            // The tip appears only with touch-to-spin on, auto-spin off, spin on, no flip done
            // yet, and the hull past and above a milestone that still exists.
            if (ObscuredPrefs.GetBool("config_touchInAirToSpin") && !ObscuredPrefs.GetBool("config_autoSpin") && ObscuredPrefs.GetBool("config_spin") && !ObscuredPrefs.GetBool("flipDone") && level.flipTipMilestone && offroader.hull.transform.position.x > level.flipTipMilestone.transform.position.x && offroader.hull.transform.position.y > level.flipTipMilestone.transform.position.y) {
                ShowFlipTip();
            }
        }
    }

    void ShowFlipTip() {
        // Destroying the milestone makes the Update check fail from then on, so the tip shows
        // once.
        Destroy(level.flipTipMilestone);
        GetComponent<UIManager>().buttonRestart.SetActive(false);
        // Slows time from 1 to 0.001 over 0.2 s; fixedDeltaTime scales with it so physics steps
        // shrink along with time.
        LeanTween.value(1, 0.001f, 0.2f).setOnUpdate((float val) => { Time.timeScale = val; Time.fixedDeltaTime = 0.02f * val; }).setOnComplete(() => {
            flipTip.SetActive(true);
        });
    }

    void HideFlipTip() {
        GetComponent<UIManager>().buttonRestart.SetActive(true);
        flipTip.SetActive(false);
        // Brings time back to normal within 0.02 s, restoring fixedDeltaTime to 0.02 at scale 1.
        LeanTween.value(0f, 1, 0.02f).setOnUpdate((float val) => { Time.timeScale = val; Time.fixedDeltaTime = 0.02f * val; });
    }

    private bool HasObjectsUnderPointer(Vector2 mousePos) {
        // Only the raycaster on the canvas that holds mainPanel is tested; any hit there counts as
        // a UI tap.
        GraphicRaycaster gr = uiManager.mainPanel.GetComponentInParent<Canvas>().GetComponent<GraphicRaycaster>();
        PointerEventData pointerEventData = new PointerEventData(null);
        pointerEventData.position = mousePos;
        List<RaycastResult> results = new List<RaycastResult>();
        gr.Raycast(pointerEventData, results);
        return results.Count > 0;
    }

    public static float RotationDiff(float rotation1, float rotation2) {
        float diff;
        // Both branches compute rotation1 minus rotation2; e.g. 170 and -170 give 340, which wraps
        // to -20.
        if (rotation2 < 0) {
            diff = rotation1 + Mathf.Abs(rotation2);
        } else {
            diff = rotation1 - Mathf.Abs(rotation2);
        }
        if (diff > 180) {
            diff = -360 + diff;
        } else if (diff < -180) {
            diff = 360 + diff;
        }
        return diff;
    }

    void OnDestroy() {
    }
}
