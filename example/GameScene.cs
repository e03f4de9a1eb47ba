// The engine's part that the game's scene files and assets would play: the project's settings,
// the assets that the scripts load from Resources (blank placeholders where art would be) and the
// GamePlay scene, built from code. The start and the tests build the same scene through this class.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;

public static class GameScene {
    /// <summary>
    /// Layer numbers that Setup names "ground" and "Head"; MakeLevel puts every ground piece on the
    /// first, and MakeVehicle puts the rider's head on the second.
    /// </summary>
    public const int GroundLayer = 8, HeadLayer = 9;

    /// <summary>
    /// Creates the object with all the given components at once. The parent is joined with
    /// worldPositionStays false, so the local position, rotation and scale stay as they were made
    /// instead of being changed to keep the world pose. A null parent leaves the object at the
    /// scene's root.
    /// </summary>
    static GameObject Make(string name, Transform parent, params Type[] types) {
        var go = new GameObject(name, types);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// The position is set after parenting, so x and y are local to the parent: the wheels' -1.2
    /// and 1.2 sit on either side of the hull wherever the hull is. z is always 0.
    /// </summary>
    static GameObject MakeAt(string name, Transform parent, float x, float y, params Type[] types) {
        GameObject go = Make(name, parent, types);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    // Settings and assets; prefsFile keeps progress (null: in memory only).
    public static void Setup(string prefsFile) {
        // Earlier state is cleared first. LeanTween.cancelAll drops every tween left from an
        // earlier Setup, so none of its callbacks reach the new objects. The prefs are then
        // reloaded from the file, or emptied when prefsFile is null.
        Engine.Reset();
        LeanTween.cancelAll();
        ObscuredPrefs.Load(prefsFile);
        LayerMask.Add(GroundLayer, "ground");
        LayerMask.Add(HeadLayer, "Head");
        // A portrait screen whose safe area leaves 102 pixels at the bottom and 2436 - 102 - 2202
        // = 132 pixels at the top.
        Screen.width = 1125;
        Screen.height = 2436;
        Screen.safeArea = new Rect(0, 102, 1125, 2202);

        // Every object made between BeginLoad and EndLoad is one of the assets registered below
        // under its Resources name.
        Engine.BeginLoad();
        GameObject global = Make("GlobalManager", null, typeof(GlobalManager), typeof(SfxModule), typeof(AudioSource), typeof(Purchaser));
        // The purchaser's progress panel is a hidden child of the GlobalManager asset itself.
        global.GetComponent<Purchaser>().objToHide = Panel("PurchaseProgress", global.transform, false, typeof(Image));
        Resources.Register("GlobalManager", global);
        // Each level takes arrays of piece ends and piece heights of equal length; MakeLevel
        // traces how Level1's four pieces join.
        Resources.Register("Level1", MakeLevel("Level1", new[] { 20f, 50f, 80f, 110f }, new[] { 0f, 3f, 1f, 1f }, true));
        Resources.Register("Level2", MakeLevel("Level2", new[] { 20f, 60f, 100f, 130f }, new[] { 0f, 4f, 0f, 0f }, true));
        // For i = 2 the ends are 20, 70, 110, 140 and the heights 0, 4, 0, 0. With preset false,
        // the random levels' generators keep whatever values their fields already hold, because
        // MakeLevel sets them only for preset levels.
        for (int i = 1; i <= 3; i++)
            Resources.Register("RandomLevel" + i, MakeLevel("RandomLevel" + i, new[] { 20f, 50f + i * 10, 90f + i * 10, 120f + i * 10 }, new[] { 0f, 2f + i, 0f, 0f }, false));
        Resources.Register("Finish", Make("Finish", null, typeof(MeshRenderer)));
        Resources.Register("Hit", Make("Hit", null, typeof(ParticleSystem)));
        Resources.Register("confetti", Make("confetti", null, typeof(ParticleSystem)));
        Resources.Register("TireEdge", Make("TireEdge", null, typeof(MeshFilter), typeof(MeshRenderer)));
        GameObject vertex = Make("BlobVertex", null, typeof(BlobVertex), typeof(Rigidbody2D), typeof(CircleCollider2D));
        vertex.GetComponent<CircleCollider2D>().radius = 0.06f;
        Resources.Register("BlobVertex", vertex);
        // Each clip is 44100 samples of one channel at 44100 Hz, which is one second of audio. It
        // is registered under the same name that SfxModule.PlaySound loads.
        foreach (string clip in new[] { "motorStart", "motorStop", "motorRazgon", "motorDrag", "motorStandBy", "motorRunning", "Hit0", "starArrived", "goldStar" })
            Resources.Register(clip, AudioClip.Create(clip, 44100, 1, 44100, false));
        for (int i = 0; i < 3; i++) Resources.Register("Terrain" + i, new Material("Terrain" + i));
        Engine.EndLoad();

        // Registered after EndLoad, so the scene is built only when it is loaded by this name, and
        // every asset above is already in Resources by then. BuildGamePlay depends on that for
        // BlobVertex.
        SceneManager.Register("GamePlay", BuildGamePlay);
    }

    // A level: a flat start, generated pieces to the given ends, and a flat piece under the finish.
    static GameObject MakeLevel(string name, float[] ends, float[] heights, bool preset) {
        GameObject level = Make(name, null, typeof(Level));
        // Each piece starts where the one before it ended, so the ground is continuous; after the
        // loop, x and y hold the last piece's end.
        float x = 0, y = 0;
        for (int i = 0; i < ends.Length; i++) {
            // Only inner pieces get a TerrainGenerator, so a level of one or two pieces has none.
            // For Level1 (ends 20, 50, 80, 110; heights 0, 3, 1, 1) this gives a flat
            // (0,0)-(20,0), generated pieces (20,0)-(50,3) and (50,3)-(80,1), and a flat
            // (80,1)-(110,1).
            bool generated = i > 0 && i < ends.Length - 1;
            GameObject piece = generated
                ? Make("Ground" + i, level.transform, typeof(EdgeCollider2D), typeof(TerrainGenerator), typeof(TerrainPiece), typeof(MeshFilter), typeof(MeshRenderer))
                : Make("Ground" + i, level.transform, typeof(EdgeCollider2D), typeof(TerrainPiece), typeof(MeshFilter), typeof(MeshRenderer));
            piece.layer = GroundLayer;
            piece.tag = "ground";
            // Each piece starts as a two-point line. A generator later fills in points between
            // these two ends and keeps the ends themselves, so the joins between pieces survive.
            piece.GetComponent<EdgeCollider2D>().points = new[] { new Vector2(x, y), new Vector2(ends[i], heights[i]) };
            // Preset levels fix the generator's slope range, slope step and segment length.
            if (generated && preset) {
                TerrainGenerator tg = piece.GetComponent<TerrainGenerator>();
                tg.angleRange = 0.8f;
                tg.angleDelta = 0.15f;
                tg.segLength = 1.2f;
            }
            x = ends[i];
            y = heights[i];
        }
        // The finish sits 10 back from the last end and 5 above it, which is (100, 6) for Level1.
        // With an empty ends array no piece is made and the finish lands at (-10, 5).
        MakeAt("FinishMarker", level.transform, x - 10, y + 5, typeof(Finish));
        // The milestone's local position is fixed and does not depend on the ground's shape.
        level.GetComponent<Level>().flipTipMilestone = MakeAt("FlipTipMilestone", level.transform, 30, -20);
        return level;
    }

    /// <summary>
    /// Builds the hull at height 1.5 above x, with two soft-body wheels and a jointed rider under
    /// it. Because they are all descendants of the hull, deactivating the hull hides the whole
    /// vehicle, as BuildGamePlay does with the bike.
    /// </summary>
    static Offroader MakeVehicle(string name, Transform parent, GameObject vertex, float x) {
        GameObject hull = MakeAt(name, parent, x, 1.5f, typeof(Offroader), typeof(Hull), typeof(Rigidbody2D), typeof(PolygonCollider2D), typeof(MeshRenderer));
        hull.GetComponent<MeshRenderer>().sharedMaterial = new Material("Car") { color = new Color(0.2f, 0.5f, 0.9f, 1) };
        hull.GetComponent<Rigidbody2D>().mass = 3;
        Hull h = hull.GetComponent<Hull>();
        // Only Intact shows at first; Broken starts hidden.
        h.intact = Make("Intact", hull.transform);
        h.broken = Make("Broken", hull.transform);
        h.broken.SetActive(false);
        Offroader car = hull.GetComponent<Offroader>();
        car.hull = h;
        // The wheels sit at -1.2 and 1.2 along the hull and 0.7 below it. Each is a Blob made from
        // the shared BlobVertex asset, with 40 circles and a default pressure of 30.
        foreach (float wx in new[] { -1.2f, 1.2f }) {
            GameObject wheel = MakeAt("Wheel", hull.transform, wx, -0.7f, typeof(Blob), typeof(Wheel), typeof(MeshFilter), typeof(MeshRenderer));
            Blob blob = wheel.GetComponent<Blob>();
            blob.blobVertex = vertex.GetComponent<BlobVertex>();
            blob.circlesInBody = 40;
            blob.pressureDef = 30;
            Make("Dust", wheel.transform, typeof(ParticleSystem));
            car.wheels.Add(wheel);
            // The wheel's visual is a child of the hull, not of the wheel, and it reaches its blob
            // only through this reference.
            GameObject visual = Make("WheelVisual", hull.transform, typeof(WheelVisual), typeof(MeshFilter), typeof(MeshRenderer));
            visual.GetComponent<WheelVisual>().blob = blob;
        }
        Make("Exhaust", hull.transform, typeof(ParticleSystem), typeof(ParticleDirector));

        Rigidbody2D hullBody = hull.GetComponent<Rigidbody2D>();
        GameObject rider = Make("Rider", hull.transform);
        // The body hangs from the hull by a spring anchored 0.5 up and by a hinge.
        Body body = MakeAt("Body", rider.transform, 0, 0.6f, typeof(Body), typeof(Rigidbody2D), typeof(SpringJoint2D), typeof(HingeJoint2D)).GetComponent<Body>();
        body.GetComponent<SpringJoint2D>().connectedBody = hullBody;
        body.GetComponent<SpringJoint2D>().anchor = new Vector2(0, 0.5f);
        body.GetComponent<HingeJoint2D>().connectedBody = hullBody;
        body.hull = hull;
        // The head is a trigger on HeadLayer, so contact with the ground reaches it as
        // OnTriggerEnter2D, which is what Program.Crash sends.
        body.head = MakeAt("Head", rider.transform, 0, 1.4f, typeof(Head), typeof(Rigidbody2D), typeof(CircleCollider2D));
        body.head.layer = HeadLayer;
        body.head.GetComponent<CircleCollider2D>().isTrigger = true;
        body.hand = Make("Hand", rider.transform, typeof(Rigidbody2D), typeof(HingeJoint2D));
        body.foot = Make("Foot", rider.transform, typeof(Rigidbody2D), typeof(HingeJoint2D));
        body.knee = Make("Knee", rider.transform, typeof(Rigidbody2D), typeof(HingeJoint2D));
        body.shoulder = Make("Shoulder", rider.transform, typeof(Rigidbody2D), typeof(SpringJoint2D));
        body.pedals = Make("Pedals", rider.transform);
        body.leftLegMesh = Make("LeftLegMesh", rider.transform);
        body.leftLegMesh.SetActive(false);
        // Hand and foot are hinged to the hull and the knee to the foot; the shoulder is then
        // sprung to the body.
        foreach (GameObject part in new[] { body.hand, body.foot, body.knee })
            part.GetComponent<HingeJoint2D>().connectedBody = part == body.knee ? body.foot.GetComponent<Rigidbody2D>() : hullBody;
        body.shoulder.GetComponent<SpringJoint2D>().connectedBody = body.GetComponent<Rigidbody2D>();
        return car;
    }

    /// <summary>
    /// Puts RectTransform first among the components so that every UI object has a rect transform;
    /// the casts to RectTransform below depend on this.
    /// </summary>
    static GameObject UI(string name, Transform parent, params Type[] types) {
        Type[] all = new Type[types.Length + 1];
        all[0] = typeof(RectTransform);
        types.CopyTo(all, 1);
        return Make(name, parent, all);
    }

    /// <summary>
    /// The active flag is set once, right after creation. Children added later keep their own flags
    /// and show when the panel is shown.
    /// </summary>
    static GameObject Panel(string name, Transform parent, bool active, params Type[] types) {
        GameObject panel = UI(name, parent, types);
        panel.SetActive(active);
        return panel;
    }

    /// <summary>
    /// A two-state button with on and off sprites, each with a pressed variant, named by suffix:
    /// for "Sound" these are SoundOn, SoundOff, SoundOnPressed and SoundOffPressed.
    /// </summary>
    static GameObject Toggle(string name, Transform parent) {
        GameObject button = UI(name, parent, typeof(Image), typeof(Button), typeof(ButtonAvailSwitcher));
        ButtonAvailSwitcher s = button.GetComponent<ButtonAvailSwitcher>();
        s.activeSprite = new Sprite { name = name + "On" };
        s.passiveSprite = new Sprite { name = name + "Off" };
        s.activeSpriteHover = new Sprite { name = name + "OnPressed" };
        s.passiveSpriteHover = new Sprite { name = name + "OffPressed" };
        return button;
    }

    public static void BuildGamePlay() {
        // Needs Setup to have registered BlobVertex; both vehicles' wheels use this one asset.
        GameObject vertex = (GameObject)Resources.Load("BlobVertex");
        Offroader offroader = MakeVehicle("Offroader", null, vertex, 0);
        // The bike is built like the offroader at the same place and then hidden. LevelManager
        // receives both vehicles.
        Offroader bike = MakeVehicle("Bike", null, vertex, 0);
        bike.gameObject.SetActive(false);

        GameObject camera = MakeAt("Main Camera", null, 0, 0, typeof(Camera), typeof(CameraManager), typeof(SuperBlur.SuperBlur));
        camera.tag = "MainCamera";
        // Moved back to z -10 here, because MakeAt always puts z at 0.
        camera.transform.localPosition = new Vector3(0, 0, -10);
        CameraManager follow = camera.GetComponent<CameraManager>();
        // The camera follows the offroader's hull, not the bike's.
        follow.mainCharacter = offroader.hull.gameObject;
        follow.follow = true;
        follow.lagX = follow.lagY = 5;
        follow.offsetX = 3;
        SuperBlur.SuperBlur blur = camera.GetComponent<SuperBlur.SuperBlur>();
        blur.blurMaterial = new Material("Blur");
        blur.UIMaterial = new Material("BlurUI");
        blur.renderMode = SuperBlur.RenderMode.UI;
        blur.downsample = 2;
        for (int i = 0; i < 3; i++) Make("Background" + i, camera.transform, typeof(MeshRenderer));

        GameObject canvas = UI("Canvas", null, typeof(Canvas), typeof(GraphicRaycaster));
        GameObject manager = Make("LevelManager", null, typeof(LevelManager), typeof(UIManager));
        UIManager ui = manager.GetComponent<UIManager>();
        ui.mainPanel = (RectTransform)UI("MainPanel", canvas.transform).transform;
        Transform main = ui.mainPanel;
        ui.hand = UI("Hand", main, typeof(Image));
        ui.message = UI("Message", main, typeof(TextMeshProUGUI), typeof(UIMessage)).GetComponent<UIMessage>();

        // Of all the panels, only StartPanel starts active. The in-game, win, levels and settings
        // panels and FlipTip all start hidden.
        ui.startPanel = Panel("StartPanel", main, true, typeof(UIStartPanel));
        ui.startPanel.GetComponent<UIStartPanel>().coinsText = UI("Coins", ui.startPanel.transform, typeof(Text)).GetComponent<Text>();
        ui.buttonSkipLevel = UI("SkipLevel", ui.startPanel.transform, typeof(Image), typeof(Button));

        ui.inGamePanel = Panel("InGamePanel", main, false, typeof(UIInGamePanel));
        UIInGamePanel inGame = ui.inGamePanel.GetComponent<UIInGamePanel>();
        inGame.textLevel = UI("Level", ui.inGamePanel.transform, typeof(Text)).GetComponent<Text>();
        inGame.pBar = UI("ProgressBar", ui.inGamePanel.transform, typeof(Image), typeof(ProgressBar)).GetComponent<ProgressBar>();
        ((RectTransform)inGame.pBar.transform).sizeDelta = new Vector2(600, 40);
        inGame.pBar.carIcon = UI("CarIcon", inGame.pBar.transform, typeof(Image)).transform;
        ui.buttonRestart = UI("Restart", ui.inGamePanel.transform, typeof(Image), typeof(Button));

        ui.winPanel = Panel("WinPanel", main, false, typeof(UIWinPanel));
        UIWinPanel win = ui.winPanel.GetComponent<UIWinPanel>();
        win.textLevel = UI("Place", ui.winPanel.transform, typeof(Text)).GetComponent<Text>();
        win.textCoins = UI("Coins", ui.winPanel.transform, typeof(Text)).GetComponent<Text>();
        win.buttonNext = UI("Next", ui.winPanel.transform, typeof(Image), typeof(Button));
        win.buttonRetry = UI("Retry", ui.winPanel.transform, typeof(Image), typeof(Button));
        win.wheelOfFortune = Panel("WheelOfFortune", ui.winPanel.transform, false);
        // Three star images, all hidden at first.
        win.stars = new GameObject[3];
        for (int i = 0; i < 3; i++) {
            win.stars[i] = UI("Star" + i, ui.winPanel.transform, typeof(Image));
            win.stars[i].SetActive(false);
        }

        ui.levelsPanel = Panel("LevelsPanel", main, false);
        ui.settingsPanel = Panel("SettingsPanel", main, false);
        ui.buttonSound = Toggle("Sound", ui.settingsPanel.transform);
        ui.buttonVibro = Toggle("Vibration", ui.settingsPanel.transform);

        LevelManager levelManager = manager.GetComponent<LevelManager>();
        levelManager.offroader = offroader;
        levelManager.bike = bike;
        // FlipTip hangs from the canvas itself, outside MainPanel.
        levelManager.flipTip = Panel("FlipTip", canvas.transform, false, typeof(Text));
    }
}
