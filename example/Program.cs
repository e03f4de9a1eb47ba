// The start: does the engine's part (loads the GamePlay scene, runs frames, passes on input and the
// physics' contacts) and reads typed commands, one a line, printing a status line after each.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;

public static class Program {
    /// <summary>
    /// Each acting command runs one or more frames of this length after it acts, so its effects
    /// show in the status printed next.
    /// </summary>
    public const float FrameTime = 1f / 60;
    /// <summary>
    /// The time of the last Move, shared across calls. It starts at 0, so the first move's velocity
    /// is spread over all the time since the start.
    /// </summary>
    static float lastMoveTime;

    public static void Main() {
        // Progress is kept under the user's home folder, and the folder is created first so that
        // the prefs file can be written there.
        string prefs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".hillclimb", "prefs.json");
        Directory.CreateDirectory(Path.GetDirectoryName(prefs));
        GameScene.Setup(prefs);
        SceneManager.LoadScene("GamePlay");
        Engine.Frame(FrameTime);
        Console.WriteLine(Status());
        string line;
        while ((line = Console.ReadLine()) != null) {
            // The line is split on spaces with empty words dropped, so extra spaces do not matter.
            // A blank line prints nothing, not even a status.
            string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) continue;
            if (w[0] == "quit") break;
            try {
                Console.WriteLine(Run(w));
            } catch (Exception e) {
                // Errors such as a missing argument or a bad number are printed instead of ending
                // the loop. The inner exception is shown because reflection wraps the exception of
                // a method that Click invokes.
                Console.WriteLine("cannot " + line.Trim() + ": " + (e.InnerException ?? e).Message);
            }
            Console.WriteLine(Status());
        }
    }

    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    public static void Wait(float seconds) {
        // The frame count is rounded to a whole number: "wait 0.5" runs 30 frames, while "wait
        // 0.005" runs none.
        for (int i = 0; i < Math.Round(seconds / FrameTime); i++) Engine.Frame(FrameTime);
    }

    static LevelManager Manager => (LevelManager)Object.FindObjectOfType(typeof(LevelManager));

    // One command; returns what it did.
    public static string Run(string[] w) {
        LevelManager lm = Manager;
        switch (w[0]) {
            case "wait": Wait(F(w[1])); return "waited " + w[1] + " s";
            case "press": case "release":
                Input.mouseHeld = w[0] == "press";
                Engine.Frame(FrameTime);
                return w[0] == "press" ? "pressed" : "released";
            // In "click NAME N", N becomes the method's first argument.
            case "click": return Click(w[1], w.Length > 2 ? (int?)int.Parse(w[2]) : null);
            // Move, land and crash act only on the offroader, never on the bike.
            case "move": Move(lm.offroader, F(w[1]), F(w[2]), w.Length > 3 ? F(w[3]) : 0); return "moved";
            case "land": Land(lm.offroader); return "landed";
            case "crash": Crash(lm.offroader); return "crashed";
        }
        return "unknown command " + w[0] + " (wait S, press, release, click NAME [N], move X Y [ANGLE], land, crash, quit)";
    }

    // What a UI button's onClick does: the public method of that name on the scene's components.
    public static string Click(string name, int? arg) {
        // Only the first component found with a public instance method of that name is called. A
        // method declared in the UnityEngine namespace is passed over.
        foreach (Object o in Object.FindObjectsOfType(typeof(MonoBehaviour))) {
            MethodInfo m = o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public);
            if (m == null || m.DeclaringType.Namespace == "UnityEngine") continue;
            int n = m.GetParameters().Length;
            // The first parameter gets N, or 0 when N is not given, and the others get their
            // declared defaults. For M(int level, bool b = true), "click M 3" calls M(3, true).
            // When the types do not fit, Invoke throws and Main prints the error.
            object[] args = n == 0 ? new object[0] : new object[] { arg ?? 0 }.Concat(m.GetParameters().Skip(1).Select(p => p.DefaultValue)).ToArray();
            m.Invoke(o, args);
            Engine.Frame(FrameTime);
            return "clicked " + name;
        }
        return "no button does " + name;
    }

    // The physics' part: the vehicle is carried so that its hull is at x, y, turned angle degrees;
    // its velocity is the move over the time since the last move.
    public static void Move(Offroader car, float x, float y, float angle) {
        Rigidbody2D hull = car.hull.GetComponent<Rigidbody2D>();
        Vector2 from = hull.position;
        // The hull is placed directly rather than pushed by forces.
        hull.position = new Vector2(x, y);
        hull.rotation = angle;
        // dt is at least one frame. Moving from x 0 to x 3 half a second after the last move gives
        // a velocity of 6 along x; two moves within the same frame use 1/60 s.
        float dt = Math.Max(Time.time - lastMoveTime, FrameTime);
        hull.velocity = (hull.position - from) / dt;
        lastMoveTime = Time.time;
        Engine.Frame(FrameTime);
    }

    static Collider2D Ground() {
        // Takes the first edge collider found as the ground; returns null when there is none.
        foreach (Object o in Object.FindObjectsOfType(typeof(EdgeCollider2D))) return (Collider2D)o;
        return null;
    }

    static Collision2D Contact(Rigidbody2D body, Vector2 relativeVelocity) => new Collision2D {
        collider = Ground(), otherRigidbody = body, relativeVelocity = relativeVelocity,
        contacts = new[] { new ContactPoint2D { point = body.position, normal = Vector2.up } }
    };

    // The lower rim circles of both wheels and the hull touch the ground, which stops the hull.
    public static void Land(Offroader car) {
        Rigidbody2D hull = car.hull.GetComponent<Rigidbody2D>();
        // The impact is the hull's velocity reversed, read before the velocity is zeroed.
        Vector2 relative = -hull.velocity;
        foreach (GameObject wheel in car.wheels) {
            Blob blob = wheel.GetComponent<Blob>();
            foreach (BlobVertex v in blob.vertices)
                if (v.transform.position.y < blob.centerVertex.transform.position.y)
                    v.gameObject.SendMessage("OnCollisionEnter2D", Contact(v.GetComponent<Rigidbody2D>(), relative));
        }
        car.hull.gameObject.SendMessage("OnCollisionEnter2D", Contact(hull, relative));
        // Zeroed only after the messages, so their handlers still read the moving hull's velocity.
        hull.velocity = Vector2.zero;
        Engine.Frame(FrameTime);
    }

    // The rider's head touches the ground.
    public static void Crash(Offroader car) {
        // Passes the ground collider as the trigger's other collider, as if the head had entered
        // the ground.
        car.GetComponentInChildren<Head>().gameObject.SendMessage("OnTriggerEnter2D", Ground());
        Engine.Frame(FrameTime);
    }

    public static string Status() {
        LevelManager lm = Manager;
        if (lm == null) return "(no scene)";
        UIManager ui = lm.GetComponent<UIManager>();
        // Lists by name the panels that are active in the hierarchy, so a panel whose parent is
        // hidden is left out.
        string panels = string.Join(",", new[] { ui.startPanel, ui.inGamePanel, ui.winPanel, ui.settingsPanel, ui.levelsPanel, lm.flipTip }
            .Where(p => p.activeInHierarchy).Select(p => p.name));
        Rigidbody2D hull = lm.offroader.hull.GetComponent<Rigidbody2D>();
        // The spin is read from the first wheel's centre vertex only.
        float spin = lm.offroader.wheels[0].GetComponent<Blob>().centerVertex.GetComponent<Rigidbody2D>().angularVelocity;
        return string.Format(CultureInfo.InvariantCulture,
            "level {0} | {1} | panels [{2}] | message \"{3}\" | hull ({4:F2}, {5:F2}) rot {6:F0} | wheel spin {7:F0} | torque {8:F0} | time scale {9:F3} | volume {10:F2}",
            GlobalManager.GetCurrentLevel(), lm.gameEnded ? "ended" : lm.gameStarted ? "started" : "not started", panels,
            ui.message.text.text.Replace("\n", " "), hull.position.x, hull.position.y, hull.rotation, spin, lm.offroader.torque, Time.timeScale, AudioListener.volume);
    }
}
