// Working replacement for the LeanTween tweening library (global namespace): value, delayedCall,
// scale, move, moveY, rotateZ, cancel and cancelAll, driven each frame by a hidden behaviour, with
// the eases computed for real. Written from the calls in src/.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only the in-out-quad and out-bounce eases and the update, complete and unscaled-time setters
/// exist here. The LeanTween library's LTDescr has many more, such as setDelay and setLoopPingPong.
/// </summary>
public class LTDescr {
    static int lastId;
    public readonly int id = ++lastId;
    internal GameObject target;
    internal float from, to, time, elapsed;
    internal bool ignoreTimeScale, cancelled;
    internal Func<float, float> ease = t => t;
    internal Action<float> apply, onUpdate;
    internal Action onComplete;

    public LTDescr setOnUpdate(Action<float> onUpdate) { this.onUpdate = onUpdate; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public LTDescr setIgnoreTimeScale(bool useUnScaledTime) { ignoreTimeScale = useUnScaledTime; return this; }
    public LTDescr setEaseInOutQuad() { ease = t => t < 0.5f ? 2 * t * t : 1 - (-2 * t + 2) * (-2 * t + 2) / 2; return this; }
    public LTDescr setEaseOutBounce() {
        ease = t => {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1 / d) return n * t * t;
            if (t < 2 / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d; return n * t * t + 0.984375f;
        };
        return this;
    }

    // Advances by dt; true once finished.
    internal bool Advance(float dt) {
        elapsed += dt;
        float t = time > 0 ? Mathf.Clamp01(elapsed / time) : 1;
        float v = from + (to - from) * ease(t);
        apply?.Invoke(v);
        onUpdate?.Invoke(v);
        return t >= 1;
    }
}

public class LeanTween : MonoBehaviour {
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static GameObject driver;

    static LTDescr Add(GameObject target, float from, float to, float time) {
        if (!driver) {
            driver = new GameObject("~LeanTween");
            driver.AddComponent<LeanTween>();
            DontDestroyOnLoad(driver);
        }
        var d = new LTDescr { target = target, from = from, to = to, time = time };
        tweens.Add(d);
        return d;
    }

    void Update() {
        foreach (LTDescr d in tweens.ToArray()) {
            if (d.cancelled) continue;
            if (!ReferenceEquals(d.target, null) && !d.target) { Remove(d); continue; }
            try {
                if (!d.Advance(d.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime)) continue;
                Remove(d);
                d.onComplete?.Invoke();
            } catch (Exception e) {
                Remove(d);
                Debug.Log("Exception: " + e);
            }
        }
    }

    static void Remove(LTDescr d) { d.cancelled = true; tweens.Remove(d); }

    public static LTDescr value(float from, float to, float time) => Add(null, from, to, time);
    public static LTDescr value(GameObject gameObject, float from, float to, float time) => Add(gameObject, from, to, time);
    public static LTDescr delayedCall(float delayTime, Action callback) => delayedCall(null, delayTime, callback);
    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback) => Add(gameObject, 0, 1, delayTime).setOnComplete(callback);

    static LTDescr Lerp(GameObject gameObject, Vector3 start, Vector3 to, float time, Action<Vector3> set) {
        LTDescr d = Add(gameObject, 0, 1, time);
        d.apply = t => set(Vector3.Lerp(start, to, t));
        return d;
    }
    public static LTDescr move(GameObject gameObject, Vector3 to, float time) =>
        Lerp(gameObject, gameObject.transform.position, to, time, v => gameObject.transform.position = v);
    public static LTDescr moveY(GameObject gameObject, float to, float time) {
        LTDescr d = Add(gameObject, gameObject.transform.position.y, to, time);
        d.apply = y => { Vector3 p = gameObject.transform.position; gameObject.transform.position = new Vector3(p.x, y, p.z); };
        return d;
    }
    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) =>
        Lerp(gameObject, gameObject.transform.localScale, to, time, v => gameObject.transform.localScale = v);
    public static LTDescr rotateZ(GameObject gameObject, float to, float time) {
        Vector3 e = gameObject.transform.localEulerAngles;
        LTDescr d = Add(gameObject, e.z, to, time);
        d.apply = z => gameObject.transform.localEulerAngles = new Vector3(e.x, e.y, z);
        return d;
    }

    public static void cancel(GameObject gameObject) {
        foreach (LTDescr d in tweens.ToArray()) if (d.target == gameObject) Remove(d);
    }
    public static void cancel(GameObject gameObject, int id) {
        foreach (LTDescr d in tweens.ToArray()) if (d.target == gameObject && d.id == id) Remove(d);
    }
    public static void cancelAll() {
        foreach (LTDescr d in tweens.ToArray()) Remove(d);
    }
}
