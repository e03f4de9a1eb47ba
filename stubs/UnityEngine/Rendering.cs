// Stand-in for the engine's (Unity's) rendering, particles, audio and network request: plain
// holders of their values. Meshes keep their arrays, each renderer's material is its own copy,
// audio is silent but plays for its clip's length, and WWW answers from files under www/.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
    public class Camera : Behaviour {
        public static Camera main {
            get {
                foreach (GameObject go in Engine.objects.ToArray())
                    if (go.tag == "MainCamera" && go.activeInHierarchy && go.GetComponent<Camera>() is Camera c && c.enabled) return c;
                return null;
            }
        }
    }

    public class Canvas : Behaviour {
        public float scaleFactor = 1;
    }

    public class Texture : Object { }

    public class Sprite : Object { }

    public class Material : Object {
        public Color color = Color.white;
        internal readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        public Material(string name) { this.name = name; }
        /// <summary>
        /// Copies only name and color, not textures set with SetTexture; Unity's copy constructor
        /// copies every property, textures included.
        /// </summary>
        public Material(Material source) { name = source.name; color = source.color; }
        public void SetTexture(int nameID, Texture value) { textures[nameID] = value; }
        public Texture GetTexture(int nameID) => textures.TryGetValue(nameID, out Texture t) ? t : null;
    }

    public class Renderer : Component {
        public bool enabled = true;
        public Material sharedMaterial;
        bool own;
        // The first read makes this renderer's own copy, as the engine does.
        public Material material {
            get {
                if (!own && sharedMaterial != null) { sharedMaterial = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" }; own = true; }
                return sharedMaterial;
            }
            set { sharedMaterial = value; own = false; }
        }
        internal override void OnCloned() { own = false; }
    }

    public class MeshRenderer : Renderer { }

    public class Mesh : Object {
        Vector3[] _vertices = new Vector3[0];
        int[] _triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        /// <summary>
        /// Returns the stored array itself, so writing into it changes the mesh; Unity returns a
        /// fresh copy on each read.
        /// </summary>
        public Vector3[] vertices { get { return _vertices; } set { _vertices = value; } }
        public int[] triangles {
            get { return _triangles; }
            set {
                foreach (int i in value)
                    if (i < 0 || i >= _vertices.Length) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return; }
                _triangles = value;
            }
        }
        public void Clear() { _vertices = new Vector3[0]; _triangles = new int[0]; uv = new Vector2[0]; }
        /// <summary>
        /// Does nothing, unlike Unity, which computes normals from the triangles.
        /// </summary>
        public void RecalculateNormals() { }
    }

    public class MeshFilter : Component {
        public Mesh sharedMesh;
        public Mesh mesh {
            // Returns the shared mesh itself when one is set; Unity's mesh property duplicates a
            // shared mesh on first access and returns the copy.
            get { return sharedMesh ? sharedMesh : (sharedMesh = new Mesh()); }
            set { sharedMesh = value; }
        }
    }

    public enum RenderTextureFormat { ARGB32, Default = 7 }

    public class RenderTexture : Texture {
        public int width, height;
        public RenderTextureFormat format;
        // What was last blitted into it, and through which material (plain: no pixels).
        public Texture source;
        public Material blitMaterial;
        static readonly List<RenderTexture> pool = new List<RenderTexture>();
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default) {
            this.width = width; this.height = height; this.format = format;
        }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) {
            RenderTexture t = pool.Find(p => p.width == width && p.height == height && p.format == format);
            if (t != null) { pool.Remove(t); return t; }
            return new RenderTexture(width, height, depthBuffer, format);
        }
        public static void ReleaseTemporary(RenderTexture temp) { if (!pool.Contains(temp)) pool.Add(temp); }
    }

    public static class Graphics {
        public static void Blit(RenderTexture source, RenderTexture dest) => Blit(source, dest, null);
        public static void Blit(RenderTexture source, RenderTexture dest, Material mat) {
            // A null dest does nothing here; Unity blits to the screen instead.
            if (dest == null) return;
            dest.source = source;
            dest.blitMaterial = mat;
        }
    }

    public class ParticleSystem : Component {
        public bool isPlaying;
        internal Color startColor;
        internal MinMaxCurve startSpeed;
        public MainModule main => new MainModule(this);
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }

        public struct MainModule {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public MinMaxGradient startColor { get { return new MinMaxGradient(system.startColor); } set { system.startColor = value.color; } }
            public MinMaxCurve startSpeed { get { return system.startSpeed; } set { system.startSpeed = value; } }
        }

        public struct MinMaxCurve {
            public float constantMin, constantMax;
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
        }

        public struct MinMaxGradient {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioClip : Object {
        public float length;
        // A silent clip of that many samples.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public static class AudioListener {
        public static float volume = 1;
    }

    public static class AudioSettings {
        public static double dspTime => Time.unscaledTime;
    }

    // Silent: plays from Play or PlayDelayed until Stop, a scheduled end or its clip's length has passed.
    public class AudioSource : Behaviour {
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        public bool loop;
        public AudioRolloffMode rolloffMode;
        bool playing;
        double start, end = double.MaxValue;
        float offset;

        public bool isPlaying => playing && clip != null && AudioSettings.dspTime >= start && AudioSettings.dspTime < end
            && (loop || AudioSettings.dspTime - start + offset < clip.length);
        public float time {
            get { return playing && clip != null ? (float)Math.Max(0, AudioSettings.dspTime - start + offset) % Math.Max(clip.length, 1e-6f) : offset; }
            set { offset = value; start = AudioSettings.dspTime; }
        }
        public void Play() => PlayDelayed(0);
        public void PlayDelayed(float delay) { playing = true; start = AudioSettings.dspTime + Math.Max(0, delay); end = double.MaxValue; }
        public void Stop() { playing = false; offset = 0; }
        public void SetScheduledEndTime(double time) { end = time; }
    }

    public class WaitForSeconds {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // Answers from files under root by the URL's path, as the config server would; a missing file
    // gives an error text, as a failed request does.
    public class WWW {
        public static string root = Path.Combine(AppContext.BaseDirectory, "www");
        public string text = "", error;
        public bool isDone = true;
        public WWW(string url) {
            string file = Path.Combine(root, new Uri(url).AbsolutePath.TrimStart('/'));
            if (File.Exists(file)) text = File.ReadAllText(file);
            else error = "404 Not Found";
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute {
        /// <summary>
        /// The type is dropped, so nothing adds the required component, unlike Unity, which adds it
        /// along with the component.
        /// </summary>
        public RequireComponent(Type type) { }
    }

    public class AddComponentMenu : Attribute {
        public AddComponentMenu(string menuName, int order) { }
    }
}
