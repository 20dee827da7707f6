// Stand-in for UnityEngine's UI-side assets: Texture, Texture2D (a real pixel buffer; LoadImage reads PNG, and the
// size of a JPEG; EncodeToPNG writes a real PNG), Sprite, Material (keeps its properties), Shader, Font, TextAsset,
// UnityEngine.Sprites.DataUtility, and Animator/Animation (they keep their parameters and state; no clip plays).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum SpritePackingRotation { None = 0, FlipHorizontal = 1, FlipVertical = 2, Rotate180 = 3, Any = 15 }

    public class Texture : Object
    {
        protected Texture() { }
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public sealed class Texture2D : Texture
    {
        Color[] pixels;
        int w, h;

        Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Resize(width, height);
        }

        public TextureFormat format { get; private set; }
        public override int width { get => w; set { } }
        public override int height { get => h; set { } }

        void Resize(int width, int height)
        {
            w = Math.Max(1, width);
            h = Math.Max(1, height);
            pixels = new Color[w * h];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.white;
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || x + blockWidth > w || y + blockHeight > h) throw new ArgumentException("Texture2D.GetPixels: the block is outside the texture");
            Color[] block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) Array.Copy(pixels, (y + j) * w + x, block, j * blockWidth, blockWidth);
            return block;
        }
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != pixels.Length) throw new ArgumentException("Texture2D.SetPixels: the array's size must be width*height");
            Array.Copy(colors, pixels, pixels.Length);
        }
        /// <summary>
        /// Apply has an empty body. In Unity it uploads the pixel copy to the GPU, but this stub
        /// keeps only the CPU array, so SetPixels and LoadImage take effect without it.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        /// <summary>
        /// makeNoLongerReadable is ignored here. In Unity, true frees the CPU copy so that later
        /// GetPixels calls fail, while here the pixels stay readable.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        // Nothing is drawn, so the screen reads back as opaque black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    if (destX + x >= 0 && destY + y >= 0 && destX + x < w && destY + y < h) pixels[(destY + y) * w + destX + x] = Color.black;
        }

        public bool LoadImage(byte[] data) => LoadImage(data, false);
        /// <summary>
        /// markNonReadable is ignored, unlike in Unity. Unity also decodes the pixels of JPEG,
        /// 16-bit and interlaced PNG. Here such images only take their size, and their pixels stay
        /// white from Resize.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length < 24) return false;
            if (ImageCodec.DecodePng(data, out int pw, out int ph, out Color[] decoded))
            {
                Resize(pw, ph);
                if (decoded != null) pixels = decoded;
                return true;
            }
            if (ImageCodec.JpegSize(data, out int jw, out int jh)) { Resize(jw, jh); return true; }
            return false;
        }

        public byte[] EncodeToPNG() => ImageCodec.EncodePng(w, h, pixels);
    }

    // PNG in and out (8-bit grey/RGB/RGBA/palette, not interlaced) and the size of a JPEG. Rows are bottom-up, as Unity's.
    internal static class ImageCodec
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        internal static bool DecodePng(byte[] d, out int width, out int height, out Color[] result)
        {
            width = height = 0; result = null;
            for (int i = 0; i < 8; i++) if (d[i] != Signature[i]) return false;
            int depth = 0, type = 0, interlace = 0;
            byte[] palette = null, alpha = null;
            MemoryStream idat = new MemoryStream();
            for (int p = 8; p + 8 <= d.Length;)
            {
                int len = BigEndian(d, p);
                string kind = Encoding.ASCII.GetString(d, p + 4, 4);
                int body = p + 8;
                if (len < 0 || body + len > d.Length) break;
                if (kind == "IHDR") { width = BigEndian(d, body); height = BigEndian(d, body + 4); depth = d[body + 8]; type = d[body + 9]; interlace = d[body + 12]; }
                else if (kind == "PLTE") palette = d.AsSpan(body, len).ToArray();
                else if (kind == "tRNS") alpha = d.AsSpan(body, len).ToArray();
                else if (kind == "IDAT") idat.Write(d, body, len);
                else if (kind == "IEND") break;
                p = body + len + 4;
            }
            if (width <= 0 || height <= 0) return false;
            int channels = type switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (depth != 8 || interlace != 0 || channels == 0) return true; // the size is known; the pixels stay blank
            byte[] raw;
            try
            {
                idat.Position = 0;
                using var z = new ZLibStream(idat, CompressionMode.Decompress);
                using var o = new MemoryStream();
                z.CopyTo(o);
                raw = o.ToArray();
            }
            catch (InvalidDataException) { return true; }
            int stride = width * channels;
            if (raw.Length < (stride + 1) * height) return true;
            byte[] prev = new byte[stride], row = new byte[stride];
            result = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                int f = raw[y * (stride + 1)];
                Array.Copy(raw, y * (stride + 1) + 1, row, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? row[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int pred = f switch { 1 => a, 2 => b, 3 => (a + b) / 2, 4 => Paeth(a, b, c), _ => 0 };
                    row[i] = (byte)(row[i] + pred);
                }
                for (int x = 0; x < width; x++)
                {
                    int s = x * channels;
                    Color32 px = type switch
                    {
                        0 => new Color32(row[s], row[s], row[s], 255),
                        4 => new Color32(row[s], row[s], row[s], row[s + 1]),
                        2 => new Color32(row[s], row[s + 1], row[s + 2], 255),
                        6 => new Color32(row[s], row[s + 1], row[s + 2], row[s + 3]),
                        _ => palette != null && row[s] * 3 + 2 < palette.Length
                            ? new Color32(palette[row[s] * 3], palette[row[s] * 3 + 1], palette[row[s] * 3 + 2], alpha != null && row[s] < alpha.Length ? alpha[row[s]] : (byte)255)
                            : new Color32(0, 0, 0, 255)
                    };
                    result[(height - 1 - y) * width + x] = px;
                }
                (prev, row) = (row, prev);
            }
            return true;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        static int BigEndian(byte[] d, int i) => d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3];

        internal static bool JpegSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d[0] != 0xFF || d[1] != 0xD8) return false;
            for (int p = 2; p + 9 < d.Length;)
            {
                if (d[p] != 0xFF) { p++; continue; }
                byte marker = d[p + 1];
                int len = d[p + 2] << 8 | d[p + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = d[p + 5] << 8 | d[p + 6];
                    width = d[p + 7] << 8 | d[p + 8];
                    return width > 0 && height > 0;
                }
                p += 2 + len;
            }
            return false;
        }

        internal static byte[] EncodePng(int width, int height, Color[] pixels)
        {
            byte[] raw = new byte[(width * 4 + 1) * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[(height - 1 - y) * width + x];
                    int o = y * (width * 4 + 1) + 1 + x * 4;
                    raw[o] = c.r; raw[o + 1] = c.g; raw[o + 2] = c.b; raw[o + 3] = c.a;
                }
            using var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
            using var png = new MemoryStream();
            png.Write(Signature, 0, 8);
            byte[] header = new byte[13];
            WriteBigEndian(header, 0, width); WriteBigEndian(header, 4, height);
            header[8] = 8; header[9] = 6;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void WriteBigEndian(byte[] b, int i, int v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }

        static void Chunk(Stream s, string kind, byte[] data)
        {
            byte[] head = new byte[8];
            WriteBigEndian(head, 0, data.Length);
            Encoding.ASCII.GetBytes(kind, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            byte[] tail = new byte[4];
            WriteBigEndian(tail, 0, (int)~crc);
            s.Write(tail, 0, 4);
        }
    }

    public sealed class Sprite : Object
    {
        Sprite() { texture = new Texture2D(2, 2); rect = new Rect(0f, 0f, 2f, 2f); }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public SpritePackingRotation packingRotation => SpritePackingRotation.None;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) return null;
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture.name };
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> loaded = new Dictionary<string, Shader>();
        Shader() { }

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }

        // No shader is compiled here; every name finds a blank shader of that name, one per name.
        public static Shader Find(string name)
        {
            // In this stub only a null or empty name gives null. Unity's Shader.Find also returns
            // null for a name with no shader in the build.
            if (string.IsNullOrEmpty(name)) return null;
            lock (loaded)
            {
                if (!loaded.TryGetValue(name, out Shader s) || s == null) loaded[name] = s = new Shader { name = name };
                return s;
            }
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, object> props = new Dictionary<int, object>();

        Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var p in source.props) props[p.Key] = p.Value;
        }

        public Shader shader { get; set; }
        public void SetFloat(int nameID, float value) => props[nameID] = value;
        public void SetVector(int nameID, Vector4 value) => props[nameID] = value;
        public void SetTexture(int nameID, Texture value) => props[nameID] = value;
        public void SetMatrix(int nameID, Matrix4x4 value) => props[nameID] = value;
    }

    public sealed class Font : Object
    {
        Font() { }
        public Font(string name) { this.name = name; }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        public string text => Encoding.UTF8.GetString(data);
        public byte[] bytes => (byte[])data.Clone();
        public override string ToString() => text;
    }

    public struct AnimatorStateInfo
    {
        internal string stateName;
        /// <summary>
        /// This compares the exact string last given to Play. Unity's IsName also matches a state
        /// by its layer-qualified name, which matches here only if Play was given that very string.
        /// </summary>
        public bool IsName(string name) => !string.IsNullOrEmpty(stateName) && stateName == name;
    }

    // No controller or clip is loaded: the animator keeps its parameters (a host's stand-in controller reads them) and the
    // state that Play enters.
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        string state;

        public float speed { get; set; } = 1f;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetBool(string name, bool value) => parameters[name] = value;
        /// <summary>
        /// A trigger stays true here until Rebind or another Set call on the same name. In Unity, a
        /// transition that uses a trigger resets it.
        /// </summary>
        public void SetTrigger(string name) => parameters[name] = true;
        public int GetInteger(string name) => parameters.TryGetValue(name, out object v) && v is int i ? i : 0;
        public float GetFloat(string name) => parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;
        /// <summary>
        /// The state changes at once, so GetCurrentAnimatorStateInfo reports it straight after
        /// Play. Unity applies Play at the animator's next update.
        /// </summary>
        public void Play(string stateName) => state = stateName;
        // Rebinding goes back to the entry state; with no controller that is no named state.
        public void Rebind() { parameters.Clear(); state = null; }
        /// <summary>
        /// This has an empty body. Unity evaluates the controller forward by deltaTime here, but in
        /// this stub no state or parameter changes.
        /// </summary>
        public void Update(float deltaTime) { }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { stateName = state };
    }

    public sealed class Animation : Behaviour { }
}

namespace UnityEngine.Sprites
{
    // UVs of a sprite's rect in its texture; sprites here are never tightly packed, so there is no padding.
    public static class DataUtility
    {
        public static Vector4 GetOuterUV(Sprite sprite)
        {
            if (sprite == null || sprite.texture == null) return new Vector4(0f, 0f, 1f, 1f);
            Rect r = sprite.textureRect;
            float w = sprite.texture.width, h = sprite.texture.height;
            return new Vector4(r.xMin / w, r.yMin / h, r.xMax / w, r.yMax / h);
        }

        public static Vector4 GetInnerUV(Sprite sprite)
        {
            if (sprite == null || sprite.texture == null) return new Vector4(0f, 0f, 1f, 1f);
            Rect r = sprite.textureRect;
            Vector4 b = sprite.border;
            float w = sprite.texture.width, h = sprite.texture.height;
            return new Vector4((r.xMin + b.x) / w, (r.yMin + b.y) / h, (r.xMax - b.z) / w, (r.yMax - b.w) / h);
        }

        public static Vector4 GetPadding(Sprite sprite) => Vector4.zero;
    }
}
