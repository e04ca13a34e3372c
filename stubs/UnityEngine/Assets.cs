// Stand-in for Unity's assets, textures, renderers and audio (UnityEngine): only the members this project calls.
//
// Asset bundles are folders. AssetBundle.LoadFromFileAsync(path) opens the folder at path; the bundle's name is the
// folder's name. An asset is a file in it, found by its name without the extension, whatever the case; the type asked
// for picks the file:
//   Sprite, Texture2D   NAME.png       (width and height read from the PNG header; the pixels are not decoded)
//   AudioClip           NAME.wav       (length read from the WAV header)
//   TextAsset           NAME.bytes     (the bytes as they are)
//   GameObject          NAME.prefab    (a prefab: one sprite name a line, each a child with a SpriteRenderer)
//   AssetBundleManifest NAME.manifest  (one bundle name a line)
//   ScriptableObject    NAME.asset     (JSON: "type" names the class, the other members are its public fields)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public enum TextureFormat { RGB24, ARGB32, RGBA32 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        const string StandInJpg = "SJPG";
        Color[] pixels;

        /// <summary>
        /// Unity's whiteTexture is a 4 by 4 white texture; here its 16 pixels keep the default
        /// Color, with every component zero.
        /// </summary>
        public static Texture2D whiteTexture { get; } = new Texture2D(4, 4) { name = "white" };

        public Texture2D(int width, int height) { Resize(width, height); }
        /// <summary>
        /// format and mipChain are ignored here, unlike Unity, which uses them for the texture's
        /// storage.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        void Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }

        /// <summary>Reads what EncodeToJPG wrote, or the size of a PNG (its pixels stay blank).</summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            if (data == null || data.Length < 12) return false;
            if (Encoding.ASCII.GetString(data, 0, 4) == StandInJpg)
            {
                Resize(BitConverter.ToInt32(data, 4), BitConverter.ToInt32(data, 8));
                for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(data[12 + i * 3], data[13 + i * 3], data[14 + i * 3], 255);
                return true;
            }
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            Resize(BigEndian(data, 16), BigEndian(data, 20));
            return true;
        }

        internal static int BigEndian(byte[] b, int i) { return b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]; }

        public byte[] EncodeToJPG()
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            bw.Write(Encoding.ASCII.GetBytes(StandInJpg));
            bw.Write(width);
            bw.Write(height);
            foreach (Color32 c in pixels.Select(p => (Color32)p)) { bw.Write(c.r); bw.Write(c.g); bw.Write(c.b); }
            return ms.ToArray();
        }

        /// <summary>The renderer is not rebuilt: a render texture reads back as black.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.black;
        }

        /// <summary>
        /// Does nothing here; in Unity, Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }

        public Color GetPixelBilinear(float u, float v)
        {
            float x = Mathf.Clamp(u * width - 0.5f, 0, width - 1), y = Mathf.Clamp(v * height - 0.5f, 0, height - 1);
            int x0 = (int)x, y0 = (int)y, x1 = Math.Min(x0 + 1, width - 1), y1 = Math.Min(y0 + 1, height - 1);
            Color Px(int px, int py) { return pixels[px + py * width]; }
            return Color.Lerp(Color.Lerp(Px(x0, y0), Px(x1, y0), x - x0), Color.Lerp(Px(x0, y1), Px(x1, y1), x - x0), y - y0);
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        /// <summary>
        /// Empty here; in Unity, Release frees the render texture's hardware resources.
        /// </summary>
        public void Release() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
        /// <summary>
        /// Always the whole texture here; in Unity a sprite's rect can cover only part of its
        /// texture, as in an atlas.
        /// </summary>
        public Rect rect { get { return new Rect(0, 0, texture.width, texture.height); } }
        public Rect textureRect { get { return rect; } }
        public Vector2 textureRectOffset { get { return Vector2.zero; } }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public bool orthographic;
        public RenderTexture targetTexture;
    }

    public class Material
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public void SetFloat(string name, float value) { properties[name] = value; }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
    }

    public class MaterialPropertyBlock
    {
        internal Dictionary<string, object> properties = new Dictionary<string, object>();
        public void SetFloat(string name, float value) { properties[name] = value; }
        public void SetVector(string name, Vector4 value) { properties[name] = value; }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
        public Texture GetTexture(string name) { return properties.TryGetValue(name, out var t) ? t as Texture : null; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
        public int sortingOrder;
        internal MaterialPropertyBlock block;
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.properties = block == null ? new Dictionary<string, object>() : new Dictionary<string, object>(block.properties); }
        public void SetPropertyBlock(MaterialPropertyBlock properties) { block = new MaterialPropertyBlock(); properties.properties.ToList().ForEach(p => block.properties[p.Key] = p.Value); }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    // Audio

    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
        public AudioDataLoadState loadState { get; private set; }
        /// <summary>
        /// Finishes at once here; in Unity loading can run in the background, with loadState
        /// reading Loading meanwhile.
        /// </summary>
        public bool LoadAudioData() { loadState = AudioDataLoadState.Loaded; return true; }
    }

    public static class AudioSettings
    {
        /// <summary>
        /// This is the unscaled game time here, not a clock of the audio system as in Unity.
        /// </summary>
        public static double dspTime { get { return Time.unscaledTime; } }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public float panStereo;
        bool playing;
        double startDsp;
        float offset;

        float Position { get { return offset + (float)(AudioSettings.dspTime - startDsp); } }

        public float time
        {
            get { return !playing || clip == null ? offset : loop ? Position % clip.length : Position; }
            set { if (playing && AudioSettings.dspTime >= startDsp) startDsp = AudioSettings.dspTime; offset = value; }
        }

        public void Play() { PlayScheduled(AudioSettings.dspTime); }
        public void PlayScheduled(double time) { playing = clip != null; startDsp = time; }
        public void Stop() { playing = false; offset = 0; }

        /// <summary>Playing, or scheduled to play; a clip that isn't looped stops at its end.</summary>
        public bool isPlaying { get { return playing && (loop || Position < clip.length); } }
        internal bool IsAudible { get { return isPlaying && AudioSettings.dspTime >= startDsp; } }
    }

    public class WWW
    {
        /// <summary>
        /// Never set here, so it always reads null; Unity's WWW gives a clip made from the
        /// downloaded data.
        /// </summary>
        public AudioClip audioClip { get; private set; }
    }

    // Asset bundles

    public class TextAsset : Object
    {
        public byte[] bytes { get; internal set; }
    }

    public class AssetBundleManifest : Object
    {
        internal string[] bundles;
        public string[] GetAllAssetBundles() { return bundles; }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundle : Object
    {
        readonly string folder;
        readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        AssetBundle(string folder) { this.folder = folder; name = Path.GetFileName(folder).ToLowerInvariant(); }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return new AssetBundleCreateRequest { assetBundle = Directory.Exists(path) ? new AssetBundle(path) : null };
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return new AssetBundleRequest { asset = LoadAsset<T>(name) }; }

        public T LoadAsset<T>(string name) where T : Object
        {
            var file = Directory.GetFiles(folder, "*" + Extension(typeof(T)))
                .FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
            return file == null ? null : Load(file, typeof(T)) as T;
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            return Directory.GetFiles(folder, "*" + Extension(typeof(T))).OrderBy(f => f).Select(f => Load(f, typeof(T)) as T).Where(a => a != null).ToArray();
        }

        static string Extension(Type t)
        {
            if (t == typeof(Sprite) || t == typeof(Texture2D)) return ".png";
            if (t == typeof(AudioClip)) return ".wav";
            if (t == typeof(TextAsset)) return ".bytes";
            if (t == typeof(GameObject)) return ".prefab";
            if (t == typeof(AssetBundleManifest)) return ".manifest";
            return ".asset";
        }

        Object Load(string file, Type type)
        {
            var key = file + "|" + type.Name;
            if (loaded.TryGetValue(key, out var cached)) return cached;
            var assetName = Path.GetFileNameWithoutExtension(file);
            Object asset;
            if (type == typeof(Sprite)) asset = new Sprite { texture = (Texture2D)Load(file, typeof(Texture2D)) };
            else if (type == typeof(Texture2D)) { var t = new Texture2D(2, 2); t.LoadImage(File.ReadAllBytes(file)); asset = t; }
            else if (type == typeof(AudioClip)) asset = new AudioClip { length = WavLength(File.ReadAllBytes(file)) };
            else if (type == typeof(TextAsset)) asset = new TextAsset { bytes = File.ReadAllBytes(file) };
            else if (type == typeof(AssetBundleManifest)) asset = new AssetBundleManifest { bundles = Lines(file) };
            else if (type == typeof(GameObject)) asset = LoadPrefab(assetName, Lines(file));
            else
            {
                var json = File.ReadAllText(file);
                var typeName = JsonDocument.Parse(json).RootElement.GetProperty("type").GetString();
                if (typeName != type.Name && !type.IsAbstract) return null;
                var actual = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
                asset = (Object)JsonSerializer.Deserialize(json, actual, new JsonSerializerOptions { IncludeFields = true });
                if (!type.IsInstanceOfType(asset)) return null;
            }
            asset.name = assetName;
            loaded[key] = asset;
            return asset;
        }

        static string[] Lines(string file) { return File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray(); }

        GameObject LoadPrefab(string prefabName, string[] sprites)
        {
            var root = new GameObject(prefabName) { isAsset = true, scene = Host.DontDestroyScene };
            foreach (var spriteName in sprites)
            {
                var child = new GameObject(spriteName);
                child.transform.SetParent(root.transform);
                child.AddComponent<SpriteRenderer>().sprite = LoadAsset<Sprite>(spriteName);
            }
            return root;
        }

        static float WavLength(byte[] wav)
        {
            int byteRate = 0;
            for (int i = 12; i + 8 <= wav.Length;)
            {
                var id = Encoding.ASCII.GetString(wav, i, 4);
                int size = BitConverter.ToInt32(wav, i + 4);
                if (id == "fmt ") byteRate = BitConverter.ToInt32(wav, i + 16);
                if (id == "data") return byteRate > 0 ? (float)size / byteRate : 0f;
                i += 8 + size + (size & 1);
            }
            return 0f;
        }
    }
}
