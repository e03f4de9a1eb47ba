/*
 * Exercises whole game jobs through the shared GameTest helpers. Each test calls Load to start a
 * new player on a freshly loaded GamePlay scene, with any prefs written before the scene loads. It
 * then drives the game with text commands through Do, or by sending messages by hand, and checks
 * scene objects, stored prefs and the captured console log. Count over that log is how a test
 * proves an event was logged once, or that no new pulse appeared. The tests run one at a time
 * because they share static engine state and the redirected console.
 */
using System;
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using SuperBlur;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// One short test a job of the game, through the scene and commands of the start.
public class JobTests : GameTest {
    /// <summary>
    /// A first launch stores 9 as level 1's result and makes level 1 current. The second Load, with
    /// the stored level set to 7, must bring up a level whose name starts with RandomLevel rather
    /// than a numbered clone.
    /// </summary>
    [Fact]
    public void LaunchStartsLevelOneOnGeneratedJoinedGround() {
        Load();
        Assert.True(ObscuredPrefs.GetBool("firstLaunch"));
        Assert.Equal(9, GlobalManager.GetLevelResults(1));
        Assert.Equal(1, GlobalManager.GetCurrentLevel());
        Level level = Manager.level;
        Assert.Equal("Level1(Clone)", level.name);

        // Ground pieces must join end to start: each collider's first point equals the previous
        // collider's last point, compared as stored, untransformed. Every piece after the first
        // also needs two mesh vertices per edge point and the Terrain0 material.
        EdgeCollider2D[] ground = level.GetComponentsInChildren<EdgeCollider2D>();
        for (int i = 1; i < ground.Length; i++) {
            Vector2 end = ground[i - 1].points[ground[i - 1].points.Length - 1];
            Assert.Equal(end, ground[i].points[0]);
            Assert.Equal(ground[i].points.Length * 2, ground[i].GetComponent<MeshFilter>().mesh.vertices.Length);
            Assert.Same(Resources.Load("Terrain0"), ground[i].GetComponent<MeshRenderer>().sharedMaterial);
        }
        // More than ten points on the second piece rules out a bare two-point default edge.
        Assert.True(ground[1].points.Length > 10);
        // The finish sits at x 100, which is also the progress bar's finishPos checked below.
        Assert.Equal(new Vector2(100, 1.02f), (Vector2)level.finish.transform.position);

        Transform camera = Camera.main.transform;
        Assert.True(camera.GetChild(0).gameObject.activeSelf);
        Assert.False(camera.GetChild(1).gameObject.activeSelf);
        // These are the values without a config override; the failed fetch in the config test
        // expects the same 23000 torque.
        Assert.Equal(1000, Car.acceleration);
        Assert.Equal(23000, Car.maxTorque);
        ProgressBar bar = UI.inGamePanel.GetComponent<UIInGamePanel>().pBar;
        Assert.Equal(100, bar.finishPos);
        Assert.Same(Car.hull.transform, bar.car);

        Load(() => ObscuredPrefs.SetInt("level", 7));
        Assert.StartsWith("RandomLevel", Manager.level.name);
    }

    [Fact]
    public void RemoteConfigIsAppliedOrLeavesStoredValues() {
        // WWW answers by the request URL's path under root, so this file under a temporary root
        // becomes the config the game receives.
        string root = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(root, "gameConfigs"));
        File.WriteAllText(Path.Combine(root, "gameConfigs", "RC2Config.json"),
            "{\"timeBetweenAds\":30,\"maxTorque\":30000,\"acceleration\":500,\"bike\":true,\"spin\":true,\"autoSpin\":false,\"touchInAirToSpin\":true}");
        Load(() => WWW.root = root);
        Assert.Equal(30, ObscuredPrefs.GetInt("config_timeBetweenAds"));
        // With bike true the bike becomes the active car, and the camera follows that car's hull.
        Assert.Same(Manager.bike, Car);
        Assert.True(Car.gameObject.activeSelf);
        Assert.Equal(30000, Car.maxTorque);
        Assert.Same(Car.hull.gameObject, Camera.main.GetComponent<CameraManager>().mainCharacter);

        // A root with no such folder makes the request fail with a 404 error, which must be logged
        // once. Load starts a new player, so nothing from the previous config carries over:
        // maxTorque stays 23000 and touchInAirToSpin reads false.
        Load(() => WWW.root = Path.Combine(root, "none"));
        Assert.Equal(1, Count("Remote config receive error"));
        Assert.Equal(23000, Car.maxTorque);
        Assert.False(ObscuredPrefs.GetBool("config_touchInAirToSpin"));
    }

    /// <summary>
    /// The first press leaves the start panel, shows level 1 in the in-game panel and logs one
    /// progression Start. Half a second of holding must give torque below -5000 and a wheel-centre
    /// spin below -1000. Half a second after release, that spin must have dropped under a tenth of
    /// its value.
    /// </summary>
    [Fact]
    public void TapStartsHoldDrivesReleaseBrakes() {
        Load();
        Do("press");
        Assert.False(UI.startPanel.activeSelf);
        Assert.True(UI.inGamePanel.activeSelf);
        Assert.Equal("1", UI.inGamePanel.GetComponent<UIInGamePanel>().textLevel.text);
        Assert.Equal(1, Count("progression Start 1"));
        Do("wait 0.5");
        Rigidbody2D wheel = Car.wheels[0].GetComponent<Blob>().centerVertex.GetComponent<Rigidbody2D>();
        Assert.True(Car.torque < -5000);
        float spin = wheel.angularVelocity;
        Assert.True(spin < -1000);
        Do("release");
        Do("wait 0.5");
        Assert.True(Math.Abs(wheel.angularVelocity) < Math.Abs(spin) / 10);

        Transform icon = UI.inGamePanel.GetComponent<UIInGamePanel>().pBar.carIcon;
        // After moving the car to x 50 and waiting a second, the progress icon's local x rounds to
        // 0 at one decimal, and the camera has followed past x 45.
        Do("move 50 4");
        Do("wait 1");
        Assert.Equal(0, icon.localPosition.x, 1);
        Assert.True(Camera.main.transform.position.x > 45);
    }

    /// <summary>
    /// A press while the hull is already spinning sets spin and must raise its angular velocity
    /// above 100 within 0.1 s. A collision on the ground edge then clears spin.
    /// </summary>
    [Fact]
    public void AirSpinAndFlipsAnnounceOnceOnLanding() {
        Load();
        Started();
        Do("wait 0.2");
        Hull.angularVelocity = 100;
        Do("press");
        Assert.True(Car.spin);
        Do("wait 0.1");
        Assert.True(Hull.angularVelocity > 100);
        // The collision is sent by hand because this physics produces no contacts. collider is the
        // level's ground edge and otherRigidbody the hull, as the receiving side expects.
        Car.hull.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D {
            collider = Manager.level.GetComponentInChildren<EdgeCollider2D>(), otherRigidbody = Hull, contacts = new ContactPoint2D[1] });
        Assert.False(Car.spin);
        Do("release");

        // Pulses are counted before the flip, so the landing must add exactly 15 ImpactHeavy lines
        // within a second.
        int pulses = Count("[Haptic] ImpactHeavy");
        Do("move 0 1.5 250");
        Do("land");
        Assert.Equal("Backflip!", UI.message.text.text);
        Do("wait 1");
        Assert.Equal(pulses + 15, Count("[Haptic] ImpactHeavy"));
        Assert.True(ObscuredPrefs.GetBool("flipDone"));

        // After -300 the message reads 2x Flip!!, and the following -150 landing must leave that
        // same text.
        Do("move 0 1.5 -300");
        Do("land");
        Assert.Equal("2x\nFlip!!", UI.message.text.text);
        Do("move 0 1.5 -150");
        Do("land");
        Assert.Equal("2x\nFlip!!", UI.message.text.text);
    }

    /// <summary>
    /// Moving to x 35 brings up the flip tip within two seconds. Time is nearly stopped (timeScale
    /// under 0.01), the restart button is hidden and the level's flipTipMilestone is cleared. A tap
    /// hides the tip, and within a second timeScale is back to 1 at two decimals.
    /// </summary>
    [Fact]
    public void FlipTipSlowsTimeUntilTapped() {
        Load();
        Started();
        Do("move 35 5");
        Do("wait 2");
        Assert.True(Manager.flipTip.activeSelf);
        Assert.False(Manager.level.flipTipMilestone);
        Assert.False(UI.buttonRestart.activeSelf);
        Assert.True(Time.timeScale < 0.01f);
        Do("press");
        Do("release");
        Do("wait 1");
        Assert.False(Manager.flipTip.activeSelf);
        Assert.True(UI.buttonRestart.activeSelf);
        Assert.Equal(1, Time.timeScale, 2);
    }

    /// <summary>
    /// The prefs are written before the scene loads; with currentScore 3, every star on the win
    /// panel must end up active.
    /// </summary>
    [Fact]
    public void CrossingTheFinishShowsTheWinPanel() {
        Load(() => { ObscuredPrefs.SetBool("flipDone", true); ObscuredPrefs.SetInt("currentScore", 3); });
        Started();
        Do("move 101 2");
        Assert.True(Manager.gameEnded);
        Assert.False(UI.inGamePanel.activeSelf);
        Assert.Contains(All<ParticleSystem>(), p => p.name == "confetti(Clone)");
        // The win panel must still be hidden at 1.5 s and up by 3 s. By then one progression
        // Complete is logged, the blur is on at interpolation 1, and goldStar is still playing.
        Do("wait 1.5");
        Assert.False(UI.winPanel.activeSelf);
        Do("wait 1.5");
        Assert.True(UI.winPanel.activeSelf);
        Assert.Equal(1, Count("progression Complete 1"));
        SuperBlur.SuperBlur blur = Camera.main.GetComponent<SuperBlur.SuperBlur>();
        Assert.True(blur.enabled);
        Assert.Equal(1, blur.interpolation);
        AudioSource sfx = GlobalManager.sfx.GetComponent<AudioSource>();
        Assert.Equal("goldStar", sfx.clip.name);
        Assert.True(sfx.isPlaying);
        Assert.All(UI.winPanel.GetComponent<UIWinPanel>().stars, star => Assert.True(star.activeSelf));
    }

    /// <summary>
    /// crash is issued twice, yet only one progression Fail may be logged. The rider's spring and
    /// foot hinge must be gone, the broken hull shown, and the wheel set to pressure 40 and spring
    /// frequency 1.
    /// </summary>
    [Fact]
    public void CrashBreaksTheRiderLosesOnceAndReloads() {
        Load();
        Started();
        Body body = Car.GetComponentInChildren<Body>();
        Do("crash");
        Do("crash");
        Assert.False(body.GetComponent<SpringJoint2D>());
        Assert.False(body.foot.GetComponent<HingeJoint2D>());
        Assert.True(body.leftLegMesh.activeSelf);
        Assert.Equal(0, body.head.layer);
        Hull hull = Car.hull;
        Assert.True(hull.broken.activeSelf);
        Assert.False(hull.intact.activeSelf);
        Blob blob = Car.wheels[0].GetComponent<Blob>();
        Assert.Equal(40, blob.pressureDef);
        Assert.Equal(1, blob.vertices[0].GetComponent<SpringJoint2D>().frequency);
        Assert.Equal(1, Count("progression Fail 1"));
        Assert.True(Manager.gameEnded);

        // The same LevelManager must survive four seconds with the blur on. A different one must
        // replace it by six, showing the level reloaded with gameEnded false.
        LevelManager lost = Manager;
        Do("wait 4");
        Assert.True(Camera.main.GetComponent<SuperBlur.SuperBlur>().enabled);
        Assert.Same(lost, Manager);
        Do("wait 2");
        Assert.NotSame(lost, Manager);
        Assert.False(Manager.gameEnded);
    }

    /// <summary>
    /// The colour is read through material, which makes the hull renderer's own copy on that first
    /// read, so every later read compares the same instance.
    /// </summary>
    [Fact]
    public void HardLandingFlashesTheHullAndReturnsToItsColour() {
        Load();
        Started();
        Color own = Car.hull.GetComponent<MeshRenderer>().material.color;
        Do("move 0 6");
        Do("move 0 1.5");
        Do("land");
        // The flash must be strongly red (r over 0.9, b under 0.2) and come with Hit particles and
        // haptic lines. Two seconds later the colour matches the original at one decimal and the
        // particles are gone.
        Color flash = Car.hull.GetComponent<MeshRenderer>().material.color;
        Assert.True(flash.r > 0.9f && flash.b < 0.2f);
        Assert.Contains(All<ParticleSystem>(), p => p.name == "Hit(Clone)");
        Assert.True(Count("[Haptic] ImpactHeavy") > 0);
        Do("wait 2");
        Color back = Car.hull.GetComponent<MeshRenderer>().material.color;
        Assert.Equal(own.b, back.b, 1);
        Assert.Equal(own.r, back.r, 1);
        Assert.DoesNotContain(All<ParticleSystem>(), p => p.name == "Hit(Clone)");

        // With noVibro stored before the load, the same landing must log no new haptic line. The
        // count is taken just before land, so earlier pulses don't matter.
        Load(() => ObscuredPrefs.SetBool("noVibro", true));
        Started();
        Do("move 0 6");
        Do("move 0 1.5");
        int pulses = Count("[Haptic]");
        Do("land");
        Do("wait 0.1");
        Assert.Equal(pulses, Count("[Haptic]"));
    }

    /// <summary>
    /// The sound button starts on SoundOff. OnSound must set both AudioListener.volume and the vol
    /// pref to 1 within 1.1 s and switch the normal and pressed sprites. OnVibro stores noVibro
    /// true and shows VibrationOff.
    /// </summary>
    [Fact]
    public void MenuButtons() {
        Load();
        Do("click OnSettings");
        Assert.True(UI.settingsPanel.activeSelf);
        Assert.False(UI.startPanel.activeSelf);
        Image sound = UI.buttonSound.GetComponent<Image>();
        Assert.Equal("SoundOff", sound.sprite.name);
        Do("click OnSound");
        Do("wait 1.1");
        Assert.Equal(1, AudioListener.volume);
        Assert.Equal(1, ObscuredPrefs.GetFloat("vol"));
        Assert.Equal("SoundOn", sound.sprite.name);
        Assert.Equal("SoundOnPressed", UI.buttonSound.GetComponent<Button>().spriteState.pressedSprite.name);
        Do("click OnVibro");
        Assert.True(ObscuredPrefs.GetBool("noVibro"));
        Assert.Equal("VibrationOff", UI.buttonVibro.GetComponent<Image>().sprite.name);
        Do("click OnBack");
        Assert.True(UI.startPanel.activeSelf);
        Assert.False(UI.settingsPanel.activeSelf);

        // Each button must replace the LevelManager within 0.2 s and set the current level. Next
        // from 1 gives 2, restart keeps 2, choosing 5 gives 5, main menu keeps 5, reset gives 1,
        // and the max-level button gives 80.
        foreach (var (button, level) in new[] { ("OnNextLevel", 2), ("OnRestartLevel", 2), ("OnChooseLevel 5", 5), ("OnMainMenu", 5), ("OnResetProgress", 1), ("OnSetMaxLevel", 80) }) {
            LevelManager before = Manager;
            Do("click " + button);
            Do("wait 0.2");
            Assert.NotSame(before, Manager);
            Assert.Equal(level, GlobalManager.GetCurrentLevel());
        }
        // Over the whole loop, exactly one progression Fail 2 is logged, and the volume set
        // earlier survives every reload.
        Assert.Equal(1, Count("progression Fail 2"));
        Assert.Equal(1, AudioListener.volume);
        // An unknown handler comes back as a message rather than an exception.
        Assert.Equal("no button does OnNothing", Program.Click("OnNothing", null));
    }

    [Fact]
    public void StoreDeclinesUnlessATestPays() {
        // The store is static; every test is a new game in this one process, so unbind it from the last game's Purchaser.
        typeof(Purchaser).GetField("m_StoreController", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        Load();
        Do("click OnRestartLevel");
        Do("wait 0.2");
        Purchaser store = GlobalManager.GetInstance().GetComponent<Purchaser>();
        Assert.Equal("$0.99", store.GetProductCost(Purchaser.kProductIDNoAds));
        string bought = "none";
        store.BoughtEvent += id => bought = id;
        store.objToHide.SetActive(true);
        // With testPays off, BoughtEvent fires with a null id, replacing none, and the decline is
        // logged. The object shown before buying must be hidden within 0.3 s, and no exception may
        // appear in the log.
        Do("click BuyNoAds");
        Assert.Null(bought);
        Assert.Contains("PaymentDeclined", log.ToString());
        Do("wait 0.3");
        Assert.False(store.objToHide.activeSelf);
        Assert.DoesNotContain("Exception", log.ToString());

        // testPays is switched on after Load because Load turns it off. Buychar(3) must then
        // report the char product id with 3 appended and log one charBought analytics line.
        UnityPurchasing.testPays = true;
        store.Buychar(3);
        Assert.Equal(Purchaser.kProductIDChar + 3, bought);
        Assert.Equal(1, Count("[Analytics] charBought [index, 3]"));
        store.RestorePurchases();
        Assert.Contains("Not supported on this platform", log.ToString());
    }

    /// <summary>
    /// Every one of the 40 rim vertices hangs on the centre by a max-only distance joint of 1.01
    /// times the radius. Each is also registered to ignore the hull's polygon. makeHard turns
    /// max-only off, and makeSoft turns it back on.
    /// </summary>
    [Fact]
    public void SoftWheelPushesOutHarderWhenSquashed() {
        Load();
        Blob blob = Car.wheels[0].GetComponent<Blob>();
        Assert.Equal(40, blob.vertices.Count);
        Rigidbody2D center = blob.centerVertex.GetComponent<Rigidbody2D>();
        foreach (BlobVertex v in blob.vertices) {
            DistanceJoint2D toCenter = v.GetComponent<DistanceJoint2D>();
            Assert.Same(center, toCenter.connectedBody);
            Assert.Equal(blob.radius * 1.01f, toCenter.distance, 4);
            Assert.True(toCenter.maxDistanceOnly);
            Assert.True(Physics2D.GetIgnoreCollision(v.GetComponent<CircleCollider2D>(), Car.hull.GetComponent<PolygonCollider2D>()));
        }
        blob.makeHard();
        Assert.False(blob.vertices[5].GetComponent<DistanceJoint2D>().maxDistanceOnly);
        blob.makeSoft();
        Assert.True(blob.vertices[5].GetComponent<DistanceJoint2D>().maxDistanceOnly);

        // After a second of settling, a rim vertex's velocity is zeroed, and its speed after 0.02
        // s is the relaxed push. Every vertex is then pulled to 60% of its distance from the
        // centre: one at 1.0 moves to 0.6. After zeroing again, the speed gained in 0.02 s must
        // exceed twice the relaxed value.
        Do("wait 1");
        Rigidbody2D rim = blob.vertices[0].GetComponent<Rigidbody2D>();
        rim.velocity = Vector2.zero;
        Do("wait 0.02");
        float relaxed = rim.velocity.magnitude;
        Vector3 c = blob.centerVertex.transform.position;
        foreach (BlobVertex v in blob.vertices) v.transform.position = c + (v.transform.position - c) * 0.6f;
        Do("wait 0.02");
        rim.velocity = Vector2.zero;
        Do("wait 0.02");
        Assert.True(rim.velocity.magnitude > relaxed * 2);

        WheelVisual visual = Car.GetComponentsInChildren<WheelVisual>()[0];
        // The expected count is 41 × 2 + 2 = 84. The 20 edges track every second rim vertex, so
        // edges[2] sits on vertex 4.
        Assert.Equal(41 * 2 + 2, visual.GetComponent<MeshFilter>().mesh.vertices.Length);
        Assert.Equal(20, visual.edges.Length);
        Assert.Equal((Vector2)blob.vertices[4].transform.position, (Vector2)visual.edges[2].transform.position);
        Assert.DoesNotContain("Error:", log.ToString());

        Wheel wheel = blob.GetComponent<Wheel>();
        Do("move 0 1.5");
        // With the car landed and its wheel centre spinning at 500, LaunchParticlesLeft must play
        // the dust with start speeds of 10 to 25.
        Program.Land(Car);
        center.angularVelocity = 500;
        wheel.LaunchParticlesLeft();
        ParticleSystem dust = wheel.GetComponentInChildren<ParticleSystem>();
        Assert.True(dust.isPlaying);
        Assert.Equal(10, dust.main.startSpeed.constantMin, 1);
        Assert.Equal(25, dust.main.startSpeed.constantMax, 1);
    }

    /// <summary>
    /// While the body is tilted to 90, moving it must leave the spring's connected anchor
    /// unchanged. Once upright, the anchor moves and the distance rises above 0.1, then eases to 0
    /// at three decimals within a second.
    /// </summary>
    [Fact]
    public void RiderSpringLetsGoWhenTiltedAndEasesBackUpright() {
        Load();
        Body body = Car.GetComponentInChildren<Body>();
        SpringJoint2D spring = body.GetComponent<SpringJoint2D>();
        Do("move 0 1.5 90");
        Vector2 anchor = spring.connectedAnchor;
        body.transform.position += new Vector3(1, 0, 0);
        Do("wait 0.1");
        Assert.Equal(anchor, spring.connectedAnchor);
        Do("move 0 1.5 0");
        Do("wait 0.1");
        Assert.NotEqual(anchor, spring.connectedAnchor);
        Assert.True(spring.distance > 0.1f);
        Do("wait 1");
        Assert.Equal(0, spring.distance, 3);
    }

    /// <summary>
    /// Chains, FlexPipe and Trace are built outside the level, and their own messages run during
    /// the waits. The link prefab is registered under the name link.
    /// </summary>
    [Fact]
    public void PartsOutsideTheSceneWorkThroughTheirOwnMessages() {
        Load();
        GameObject link = new GameObject("linkPrefab", typeof(BoxCollider2D), typeof(Rigidbody2D));
        link.GetComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.1f);
        Resources.Register("link", link);
        new GameObject("post", typeof(BoxCollider2D)).transform.position = new Vector3(2, 0, 0);
        GameObject holder = new GameObject("holder");
        Chains chains = new GameObject("chains").AddComponent<Chains>();
        chains.transform.SetParent(holder.transform);
        chains.chainLinkPrefab = link;
        new GameObject("a").transform.SetParent(chains.transform);
        new GameObject("b").transform.SetParent(chains.transform);
        chains.transform.GetChild(1).position = new Vector3(2, 0, 0);

        FlexPipe pipe = new GameObject("pipe", typeof(MeshFilter), typeof(FlexPipe)).GetComponent<FlexPipe>();
        for (int i = 0; i < 3; i++) {
            CircleCollider2D circle = new GameObject("c" + i, typeof(CircleCollider2D)).GetComponent<CircleCollider2D>();
            circle.transform.position = new Vector3(i, 5 + i * 0.5f, 0);
            pipe.elements.Add(circle);
        }
        GameObject dot = new GameObject("dot", typeof(Rigidbody2D));
        Trace trace = new GameObject("trace", typeof(MeshFilter), typeof(MeshRenderer), typeof(Trace)).GetComponent<Trace>();
        trace.circle = dot;
        trace.width = 0.1f;
        Do("wait 0.1");
        dot.transform.position = new Vector3(1, 1, 0);
        Do("wait 0.05");

        Transform[] links = holder.GetComponentsInChildren<Transform>().Where(t => t.name == "link").ToArray();
        // Ends at x 0 and x 2 give four links, the second at 0.75. That fits centres 0.25, 0.75,
        // 1.25 and 1.75 for links 0.5 wide. Their hinge counts are 0, 1, 1 and 2, and the last
        // link hangs on the third.
        Assert.Equal(4, links.Length);
        Assert.Equal(0.75f, links[1].position.x, 3);
        Assert.Equal(new[] { 0, 1, 1, 2 }, links.Select(t => t.GetComponents<HingeJoint2D>().Length));
        Assert.Same(links[2].GetComponent<Rigidbody2D>(), links[3].GetComponent<HingeJoint2D>().connectedBody);
        // With three circles, the expected count is 1 + 22 + 33 + 22 + 1 = 79 vertices.
        Assert.Equal(1 + 2 * 11 + 3 * 11 + 2 * 11 + 1, pipe.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
        Assert.NotEmpty(pipe.GetComponent<MeshFilter>().sharedMesh.triangles);
        // The trace's first vertex follows the dot to (1, 1, 0) within 0.05 s.
        Assert.Equal(new Vector3(1, 1, 0), trace.GetComponent<MeshFilter>().mesh.vertices[0]);

        SuperBlur.SuperBlur blur = Camera.main.GetComponent<SuperBlur.SuperBlur>();
        blur.enabled = true;
        // OnRenderImage is sent by hand for each mode, and the asserts read what the blit records.
        // BackgroundOnly blits through blurMaterial and sets no UI background. UI sets the
        // background and copies source straight to target. OnlyUI sets the background but leaves
        // target with neither. The background is 256 wide, a quarter of 1024.
        foreach (RenderMode mode in new[] { RenderMode.BackgroundOnly, RenderMode.UI, RenderMode.OnlyUI }) {
            blur.renderMode = mode;
            blur.UIMaterial = new Material("ui");
            RenderTexture source = new RenderTexture(1024, 512, 0), target = new RenderTexture(1024, 512, 0);
            blur.gameObject.SendMessage("OnRenderImage", new object[] { source, target });
            var background = (RenderTexture)blur.UIMaterial.GetTexture(SuperBlurBase.Uniforms._BackgroundTexture);
            Assert.Equal(mode == RenderMode.BackgroundOnly, background == null);
            Assert.Equal(mode == RenderMode.BackgroundOnly ? blur.blurMaterial : null, target.blitMaterial);
            Assert.Equal(mode == RenderMode.UI, target.source == source);
            if (background != null) Assert.Equal(256, background.width);
        }

        ParticleDirector exhaust = Car.GetComponentInChildren<ParticleDirector>();
        // An upward hull velocity of 3 must turn the exhaust to 270 degrees about x, to the
        // nearest degree, within 0.02 s.
        Hull.velocity = new Vector2(0, 3);
        Do("wait 0.02");
        Assert.Equal(270, exhaust.transform.eulerAngles.x, 0);
    }
}
