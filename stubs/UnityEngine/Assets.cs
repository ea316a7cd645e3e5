// Stand-in for Unity's asset and engine-component types: Resources, TextAsset, Texture2D, Sprite, Mesh, Material, Renderer, animation, audio, colliders, Camera (headless; called members only).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        // Looks in EngineHost.ResourcesOverridePath, then in Resources/ beside this assembly.
        public static Object Load(string path)
        {
            string beside = Path.Combine(Path.GetDirectoryName(typeof(Resources).Assembly.Location) ?? ".", "Resources");
            foreach (string dir in new[] { EngineHost.ResourcesOverridePath, beside })
            {
                if (string.IsNullOrEmpty(dir)) continue;
                // Only .xml, .txt and .png files are found, tried in that order; Unity's
                // Resources.Load also finds other imported asset types such as prefabs and audio.
                foreach (string ext in new[] { ".xml", ".txt", ".png" })
                {
                    string file = Path.Combine(dir, path + ext);
                    if (!File.Exists(file)) continue;
                    Object asset = ext == ".png" ? Texture2D.FromBytes(File.ReadAllBytes(file)) : new TextAsset(File.ReadAllText(file));
                    asset.name = Path.GetFileNameWithoutExtension(file);
                    return asset;
                }
            }
            return null;
        }

        /// <summary>
        /// Casts the first file found, so a file of another type under the same name gives null;
        /// Unity's Load&lt;T&gt; looks for an asset of type T.
        /// </summary>
        public static T Load<T>(string path) where T : Object { return Load(path) as T; }
    }

    public class TextAsset : Object
    {
        readonly string content;
        internal TextAsset(string text) { content = text; }
        public string text { get { return content; } }
        public override string ToString() { return content; }
    }

    public class Texture : Object
    {
        internal int w, h;
        public int width { get { return w; } }
        public int height { get { return h; } }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { w = width; h = height; }
        internal static Texture2D FromBytes(byte[] data)
        {
            var t = new Texture2D(8, 8);
            Png.Size(data, out t.w, out t.h);
            return t;
        }

        /// <summary>
        /// ReadPixels and Apply do nothing here, so EncodeToPNG gives a white image of the
        /// texture's size instead of its pixels as Unity would.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
        public byte[] EncodeToPNG() { return Png.Blank(w, h); }
    }

    // Blank PNG writer and PNG header reader.
    static class Png
    {
        static uint[] crcTable;

        internal static void Size(byte[] data, out int width, out int height)
        {
            width = height = 8;
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != (byte)'P') return;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
        }

        internal static byte[] Blank(int width, int height)
        {
            width = Math.Max(1, width);
            height = Math.Max(1, height);
            var raw = new byte[(width * 3 + 1) * height];
            for (int i = 0; i < raw.Length; i++) raw[i] = i % (width * 3 + 1) == 0 ? (byte)0 : (byte)255;
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, (uint)width);
            BigEndian(ihdr, 4, (uint)height);
            ihdr[8] = 8; // bit depth
            ihdr[9] = 2; // RGB
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        internal static void WriteBlank(string path, int width, int height)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, Blank(width, height));
        }

        static void BigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BigEndian(head, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = Crc(Crc(0xFFFFFFFFu, head, 4, 4), data, 0, data.Length) ^ 0xFFFFFFFFu;
            var tail = new byte[4];
            BigEndian(tail, 0, crc);
            s.Write(tail, 0, 4);
        }

        static uint Crc(uint crc, byte[] b, int from, int count)
        {
            if (crcTable == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                crcTable = t;
            }
            for (int i = from; i < from + count; i++) crc = crcTable[(crc ^ b[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }
    }

    public class Sprite : Object
    {
        Sprite() { }
        /// <summary>
        /// Texture, rect and pivot are ignored; the returned sprite holds none of them, unlike
        /// Unity's.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite(); }
    }

    public class Mesh : Object { }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
    }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        public Material material
        {
            get { if (mats.Length == 0) mats = new[] { new Material() }; return mats[0]; }
            set { mats = new[] { value }; }
        }
        public Material[] materials { get { return (Material[])mats.Clone(); } set { mats = value == null ? new Material[0] : (Material[])value.Clone(); } }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
        public Mesh sharedMesh { get; set; }
    }

    public class AnimationClip : Object
    {
        internal readonly List<AnimationEvent> events = new List<AnimationEvent>();
        /// <summary>
        /// Always 0 in this stub; in Unity it is the clip's duration in seconds.
        /// </summary>
        public float length { get { return 0f; } }
        public void AddEvent(AnimationEvent evt) { events.Add(evt); }
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; }
        public float time { get; set; }
    }

    public class RuntimeAnimatorController : Object { }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimationClip this[string name]
        {
            get { return clips.TryGetValue(name, out var c) ? c : null; }
            set { clips[name] = value; }
        }
    }

    // Keeps its parameters so a test can read them; no state machine runs.
    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool GetBool(string name) { return bools.TryGetValue(name, out var b) && b; }
        public void SetBool(string name, bool value) { bools[name] = value; }
        public int GetInteger(string name) { return ints.TryGetValue(name, out var i) ? i : 0; }
        public void SetInteger(string name, int value) { ints[name] = value; }
        /// <summary>
        /// The trigger stays true until set otherwise; Unity resets a trigger once a transition
        /// consumes it.
        /// </summary>
        public void SetTrigger(string name) { bools[name] = true; }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        bool playing;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get { return playing; } }
        /// <summary>
        /// isPlaying stays true until Stop since nothing plays; in Unity it turns false when the
        /// clip ends.
        /// </summary>
        public void Play() { playing = clip != null; }
        public void Stop() { playing = false; }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
    }

    public class Collider : Behaviour
    {
        public bool isTrigger { get; set; }

        // World box: position + center scaled by lossy scale, size scaled by lossy scale (rotation ignored).
        internal virtual void WorldBox(out Vector3 min, out Vector3 max) { Box(Vector3.zero, Vector3.one, out min, out max); }

        internal void Box(Vector3 center, Vector3 size, out Vector3 min, out Vector3 max)
        {
            Vector3 s = transform.lossyScale;
            Vector3 c = transform.position + Vector3.Scale(center, s);
            Vector3 half = Vector3.Scale(size, s) * 0.5f;
            half = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z));
            min = c - half;
            max = c + half;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
        internal override void WorldBox(out Vector3 min, out Vector3 max) { Box(center, size, out min, out max); }
    }

    public class Camera : Behaviour
    {
        // The first live enabled camera tagged "MainCamera", else the first live enabled camera.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var c in Engine.components.ToArray())
                    if (c is Camera cam && cam.enabledField && Engine.Live(cam) && cam.go.activeInHierarchy)
                    {
                        if (cam.go.tag == "MainCamera") return cam;
                        if (first == null) first = cam;
                    }
                // Falls back to the first untagged camera; Unity's Camera.main gives null when no
                // enabled camera is tagged MainCamera.
                return first;
            }
        }
    }
}
