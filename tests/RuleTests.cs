/*
 * xUnit tests that load the game, drive it with Do commands and waits, and then assert on results
 * from GlobalManager, LevelManager, TerrainGenerator, UI, the store and the car's hull. Tests
 * change shared state such as ObscuredPrefs entries, SystemInfo.operatingSystem and the Unity
 * random seed, so each test calls Load first and puts the operating system string back when it is
 * done.
 */
using System;
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

// The rules, branches and error paths that the jobs rest on.
public class RuleTests : GameTest {
    [Fact]
    public void LevelResultsStyleAndIOSVersion() {
        Load();
        // Saving result 2 for level 3 changes only that level, and level 1 still reads 9. After
        // that the raw "levels" string is overwritten by hand: with lastLevel 5 the entry "95"
        // makes level 1 read 0, and so does an entry containing a non-digit.
        GlobalManager.SaveLevelResults(3, 2);
        Assert.Equal(2, GlobalManager.GetLevelResults(3));
        Assert.Equal(9, GlobalManager.GetLevelResults(1));
        GlobalManager.lastLevel = 5;
        ObscuredPrefs.SetString("levels", "95");
        Assert.Equal(0, GlobalManager.GetLevelResults(1));
        ObscuredPrefs.SetString("levels", "9x");
        GlobalManager.lastLevel = 1;
        Assert.Equal(0, GlobalManager.GetLevelResults(1));

        // Each pair maps a stored level to its expected style: level 1 gives 0, 10 gives 1, 25
        // gives 2, and 35 comes back to 0.
        foreach (var (level, style) in new[] { (1, 0), (10, 1), (25, 2), (35, 0) }) {
            ObscuredPrefs.SetInt("level", level);
            Assert.Equal(style, GlobalManager.GetLevelStyle());
        }
        // The operating system string is saved here and restored below so later tests see the real
        // value.
        string os = SystemInfo.operatingSystem;
        SystemInfo.operatingSystem = "iPhone OS 12.1";
        // Only the major number of an iPhone OS string is returned, and any other OS gives 0.
        Assert.Equal(12, GlobalManager.GetIOSVersion());
        SystemInfo.operatingSystem = "Android OS 9";
        Assert.Equal(0, GlobalManager.GetIOSVersion());
        SystemInfo.operatingSystem = os;
    }

    [Fact]
    public void RotationDifferencesWrapIntoHalfTurns() {
        // All three implementations must give the same results. Each returns the first angle minus
        // the second, wrapped into a half turn. For example, 170 - (-170) = 340 wraps to -20.
        foreach (Func<float, float, float> diff in new Func<float, float, float>[] { LevelManager.RotationDiff, FlexPipe.RotationDiff, new Wheel().CountRotationDiff }) {
            Assert.Equal(-20, diff(170, -170));
            Assert.Equal(20, diff(-170, 170));
            Assert.Equal(-20, diff(10, 30));
            Assert.Equal(90, diff(90, 0));
        }
    }

    [Fact]
    public void TerrainStaysInItsBoundsAndKeepsItsEnds() {
        Load();
        var piece = new GameObject("piece", typeof(EdgeCollider2D), typeof(TerrainGenerator));
        EdgeCollider2D edge = piece.GetComponent<EdgeCollider2D>();
        TerrainGenerator tg = piece.GetComponent<TerrainGenerator>();
        tg.angleRange = 1.0f;
        tg.angleDelta = 0.5f;
        tg.segLength = 1;
        // Init regenerates the points between the two ends given, and twenty seeds are tried. The
        // ends must stay exact. Each step must move x forward by 0.4 to 1.5 and stay within 0.5
        // radians of horizontal, the value set as angleDelta.
        for (int seed = 0; seed < 20; seed++) {
            UnityEngine.Random.InitState(seed);
            edge.points = new[] { new Vector2(0, 0), new Vector2(60, 8) };
            tg.Init();
            Vector2[] p = edge.points;
            Assert.Equal(new Vector2(0, 0), p[0]);
            Assert.Equal(new Vector2(60, 8), p[p.Length - 1]);
            for (int i = 1; i < p.Length; i++) {
                Vector2 d = p[i] - p[i - 1];
                Assert.InRange(d.x, 0.4f, 1.5f);
                Assert.True(Math.Abs(Math.Atan2(d.y, d.x)) <= 0.5f + 1e-4f);
            }
        }
        // With angleChangeChance at 0, a flat edge at y = 2 must stay flat at every generated
        // point.
        tg.angleChangeChance = 0;
        edge.points = new[] { new Vector2(0, 2), new Vector2(30, 2) };
        tg.Init();
        Assert.All(edge.points, q => Assert.Equal(2, q.y));

        UnityEngine.Random.InitState(7);
        // Loading level 80 with seed 7 gives every generator its own parameters, each of which
        // must fall inside the ranges asserted below.
        Load(() => ObscuredPrefs.SetInt("level", 80));
        foreach (TerrainGenerator random in Manager.level.GetComponentsInChildren<TerrainGenerator>()) {
            Assert.InRange(random.angleRange, 1.0f, 1.92f);
            Assert.InRange(random.segLength, 0.4f, 2.3f);
            Assert.InRange(random.angleDelta, 0.05f, 1.05f);
        }
    }

    [Fact]
    public void PlacesGetTheirSuffixes() {
        Load();
        // Place 0 falls through to "th", the same as 4.
        foreach (var (place, text) in new[] { (1, "1st"), (2, "2nd"), (3, "3rd"), (4, "4th"), (0, "0th") }) {
            ObscuredPrefs.SetInt("place", place);
            Assert.Equal(text, UIManager.PlaceToString());
        }
    }

    [Fact]
    public void ReleasingInTheAirDampsTheSpinOnTheGroundItDoesNot() {
        Load();
        Started();
        Do("land");
        // Right after landing, releasing keeps the hull mass at 3 and leaves a spin of 100
        // untouched.
        Hull.angularVelocity = 100;
        Car.Ride(false);
        Assert.Equal(3, Hull.mass);
        Assert.Equal(100, Hull.angularVelocity);
        Do("wait 0.2");
        Hull.angularVelocity = 100;
        Car.Ride(false);
        // After 0.2 s the same release raises the mass to 20 and cuts a spin of 100 down to 10.
        Assert.Equal(20, Hull.mass);
        Assert.Equal(10, Hull.angularVelocity, 3);

        Load(() => { ObscuredPrefs.SetBool("config_initialized", true); WWW.root = "/nonexistent"; });
        Do("wait 0.2");
        Hull.angularVelocity = 100;
        Do("press");
        Assert.False(Car.spin);
    }

    [Fact]
    public void HullSpeedDropsPickTheHapticStrength() {
        Load();
        // A drop from 20 to 13 gives a heavy impact, to 15 a medium one and to 17 a light one. A
        // drop from 10 to 2 fires nothing, so the size of the drop alone does not decide the
        // strength. The counts are taken before each drop so that only the one new event is
        // checked.
        foreach (var (from, to, feedback) in new[] { (20f, 13f, "ImpactHeavy"), (20f, 15f, "ImpactMedium"), (20f, 17f, "ImpactLight"), (10f, 2f, null) }) {
            Hull.velocity = new Vector2(from, 0);
            Do("wait 0.05");
            int heavy = Count("ImpactHeavy"), medium = Count("ImpactMedium"), light = Count("ImpactLight");
            Hull.velocity = new Vector2(to, 0);
            Do("wait 0.05");
            Assert.Equal(feedback == "ImpactHeavy" ? heavy + 1 : heavy, Count("ImpactHeavy"));
            Assert.Equal(feedback == "ImpactMedium" ? medium + 1 : medium, Count("ImpactMedium"));
            Assert.Equal(feedback == "ImpactLight" ? light + 1 : light, Count("ImpactLight"));
        }
    }

    [Fact]
    public void MessagesAnimateAndClear() {
        Load();
        UIMessage message = UI.message;
        Vector3 home = message.transform.position;
        // A message starts 200 units below its home position and must be back there by 0.4 s. Its
        // text is cleared by 0.6 s.
        message.Show("Hello", 0, 0.5f, 40);
        Assert.Equal(home.y - 200, message.transform.position.y, 3);
        Assert.Equal(40, message.text.fontSize);
        Do("wait 0.4");
        Assert.Equal(home.y, message.transform.position.y, 3);
        Assert.Equal("Hello", message.text.text);
        Do("wait 0.2");
        Assert.Equal("", message.text.text);

        // Mode 2 pulses the scale above 1 and must settle back to 1 within about 1.2 s.
        message.Show("Pulse", 2, 1);
        Do("wait 0.03");
        Assert.True(message.transform.localScale.x > 1.01f);
        Do("wait 1.2");
        Assert.Equal(1, message.transform.localScale.x, 3);
    }

    [Fact]
    public void StoreRefusesUnknownProductsAndSavedProgressSurvivesARestart() {
        Load();
        Purchaser store = GlobalManager.GetInstance().GetComponent<Purchaser>();
        store.objToHide.SetActive(true);
        // An unknown product id must hide objToHide, log the "not found" message and throw no
        // exception.
        store.BuyProductID("com.example.unknown");
        Do("wait 0.3");
        Assert.False(store.objToHide.activeSelf);
        Assert.Contains("either is not found or is not available", log.ToString());
        Assert.DoesNotContain("Exception", log.ToString());

        // Both Setup calls use the same temporary file, so the level, the firstLaunch flag and the
        // volume asserted after the restart must come from that file.
        string prefs = Path.Combine(Directory.CreateTempSubdirectory().FullName, "prefs.json");
        GameScene.Setup(prefs);
        UnityEngine.SceneManagement.SceneManager.LoadScene("GamePlay");
        Program.Wait(0.1f);
        Do("click OnNextLevel");
        Do("wait 0.2");
        Do("click OnSound");
        Do("wait 1.1");
        GameScene.Setup(prefs);
        UnityEngine.SceneManagement.SceneManager.LoadScene("GamePlay");
        Program.Wait(0.1f);
        Assert.Equal(2, GlobalManager.GetCurrentLevel());
        Assert.Equal("Level2(Clone)", Manager.level.name);
        Assert.False(ObscuredPrefs.GetBool("firstLaunch"));
        Assert.Equal(1, AudioListener.volume);
    }
}
