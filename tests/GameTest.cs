using System;
using System.IO;
using System.Text.RegularExpressions;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the game afresh through the start's own scene and commands, and reads its log.
public abstract class GameTest : IDisposable {
    readonly TextWriter stdout = Console.Out;
    protected readonly StringWriter log = new StringWriter();

    protected GameTest() { Console.SetOut(log); }
    public void Dispose() { Console.SetOut(stdout); }

    protected static LevelManager Manager => (LevelManager)Object.FindObjectOfType(typeof(LevelManager));
    protected static UIManager UI => Manager.GetComponent<UIManager>();
    protected static Offroader Car => Manager.offroader;
    protected static Rigidbody2D Hull => Car.hull.GetComponent<Rigidbody2D>();

    // A new player (prefs may be set first), the GamePlay scene loaded and the remote config applied.
    protected static void Load(Action prefs = null) {
        GameScene.Setup(null);
        WWW.root = Path.Combine(AppContext.BaseDirectory, "www");
        UnityPurchasing.testPays = false;
        prefs?.Invoke();
        SceneManager.LoadScene("GamePlay");
        Program.Wait(0.1f);
    }

    protected static void Do(string command) => Program.Run(command.Split(' '));

    protected int Count(string text) => Regex.Matches(log.ToString(), Regex.Escape(text)).Count;

    protected static void Started() {
        Do("press");
        Do("release");
    }

    protected static T[] All<T>() where T : Object => Array.ConvertAll(Object.FindObjectsOfType(typeof(T)), o => (T)o);
}
