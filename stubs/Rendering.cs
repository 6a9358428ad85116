// Stand-in for Unity's cameras, renderers, materials, textures and lights: it only holds what the game's scripts
// call. Nothing is drawn: a render fills its target with the camera's background colour.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, R8 = 63 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum LightShadows { None, Hard, Soft }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;

        // The scene's cameras, looked up once a frame (and again when one is made).
        static Camera[] _all;

        static Camera()
        {
            StandIn.FrameStarting += () => _all = null;
            StandIn.Resetting += () => _all = null;
        }

        public Camera() => _all = null;

        /// <summary>The first enabled camera, active in the hierarchy, tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in _all ??= StandIn.All<Camera>())
                    if (c != null && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera")
                        return c;
                return null;
            }
        }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        /// <summary>Perspective projection: pixels from the bottom left, z the depth along the camera's forward.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 v = Quaternion.Inverse(t.rotation) * (position - t.position);
            float w = pixelWidth, h = pixelHeight;
            // Half the screen's height at depth 1 is tan(fov / 2).
            float f = 0.5f * h / MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(0.5f * w + v.x * f / v.z, 0.5f * h + v.y * f / v.z, v.z);
        }

        /// <summary>Draws into the target texture: the stand-in has no scene to draw, so it is the background.</summary>
        public void Render()
        {
            if (targetTexture != null) targetTexture.Fill = backgroundColor;
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial;
        /// <summary>The box of what it draws, in its transform's space (the stand-in has no mesh): a unit cube.</summary>
        public Bounds localBounds = new Bounds(Vector3.zero, Vector3.one);

        public Bounds bounds => Box.Of(this, localBounds.center, localBounds.size).Bounds;
    }

    public class MeshRenderer : Renderer { }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        static readonly Dictionary<int, Vector4> Globals = new Dictionary<int, Vector4>();

        static Shader() => StandIn.Resetting += Globals.Clear;

        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            lock (Ids)
            {
                if (!Ids.TryGetValue(name, out int id)) Ids[name] = id = Ids.Count + 1;
                return id;
            }
        }

        public static void SetGlobalVector(int nameID, Vector4 value) => Globals[nameID] = value;
        public static Vector4 GetGlobalVector(int nameID) => Globals.TryGetValue(nameID, out var v) ? v : Vector4.zero;
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        readonly Dictionary<int, Texture> _textures;

        public Material(Shader shader)
        {
            this.shader = shader;
            _textures = new Dictionary<int, Texture>();
        }

        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            name = source.name;
            _textures = new Dictionary<int, Texture>(source._textures);
        }

        public void SetTexture(int nameID, Texture value) => _textures[nameID] = value;
        public Texture GetTexture(int nameID) => _textures.TryGetValue(nameID, out var t) ? t : null;

        /// <summary>Blends the colour between two materials' (the stand-in's only blendable property).</summary>
        public void Lerp(Material start, Material end, float t) => color = Color.Lerp(start.color, end.color, t);
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode;
    }

    public class RenderTexture : Texture
    {
        static RenderTexture() => StandIn.Resetting += () => active = null;

        public static RenderTexture active;
        public int depth;
        public RenderTextureFormat format;
        /// <summary>What it holds: the stand-in's renders and clears are all of one colour.</summary>
        internal Color Fill = new Color(0f, 0f, 0f, 0f);

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public void Release() => Fill = new Color(0f, 0f, 0f, 0f);
    }

    /// <summary>Pixels kept as bytes in the format's layout, rows from the bottom up.</summary>
    public class Texture2D : Texture
    {
        public TextureFormat format { get; }
        readonly byte[] _data;
        readonly int _size;

        public Texture2D(int width, int height, TextureFormat textureFormat = TextureFormat.RGBA32, bool mipChain = true, bool linear = false)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            _size = textureFormat == TextureFormat.RGB24 ? 3
                : textureFormat == TextureFormat.RGBA32 || textureFormat == TextureFormat.ARGB32 ? 4 : 1;
            _data = new byte[width * height * _size];
        }

        public void SetPixelData<T>(T[] data, int mipLevel, int sourceDataStartIndex = 0) where T : struct
        {
            var bytes = MemoryMarshal.AsBytes(data.AsSpan(sourceDataStartIndex));
            bytes.Slice(0, Math.Min(bytes.Length, _data.Length)).CopyTo(_data);
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        /// <summary>Copies the source area of the active render texture (the screen when none: black) to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var from = RenderTexture.active;
            Color c = from != null ? from.Fill : Color.black;
            byte B(float v) => (byte)MathF.Round(Math.Clamp(v, 0f, 1f) * 255f);
            byte[] px = format switch
            {
                TextureFormat.RGB24 => new[] { B(c.r), B(c.g), B(c.b) },
                TextureFormat.RGBA32 => new[] { B(c.r), B(c.g), B(c.b), B(c.a) },
                TextureFormat.ARGB32 => new[] { B(c.a), B(c.r), B(c.g), B(c.b) },
                TextureFormat.Alpha8 => new[] { B(c.a) },
                _ => new[] { B(c.r) },
            };
            int w = (int)source.width, h = (int)source.height;
            for (int y = Math.Max(0, destY); y < Math.Min(height, destY + h); y++)
                for (int x = Math.Max(0, destX); x < Math.Min(width, destX + w); x++)
                    px.CopyTo(_data, (y * width + x) * _size);
        }

        /// <summary>A PNG file: 8 bits a channel, grey for one-channel formats, RGB or RGBA otherwise.</summary>
        public byte[] EncodeToPNG()
        {
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + width * _size];
                // PNG rows run from the top; filter type 0 (none) on each.
                for (int y = height - 1; y >= 0; y--)
                {
                    Buffer.BlockCopy(_data, y * width * _size, row, 1, width * _size);
                    if (format == TextureFormat.ARGB32)
                        for (int i = 1; i < row.Length; i += 4)
                            (row[i], row[i + 1], row[i + 2], row[i + 3]) = (row[i + 1], row[i + 2], row[i + 3], row[i]);
                    z.Write(row);
                }
            }
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8;
            header[9] = (byte)(_size == 1 ? 0 : _size == 3 ? 2 : 6);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[12 + data.Length];
            BinaryPrimitives.WriteInt32BigEndian(b, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, b, 4);
            data.CopyTo(b, 8);
            // CRC-32 over the type and the data.
            uint crc = ~0u;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1u)));
            }
            BinaryPrimitives.WriteUInt32BigEndian(b.AsSpan(8 + data.Length), ~crc);
            s.Write(b);
        }
    }

    /// <summary>A picture for the UI; the stand-in's is blank.</summary>
    public class Sprite : Object
    {
        public Sprite() { }
        public Sprite(string name) => this.name = name;
    }

    public static class GL
    {
        /// <summary>Clears the active render texture to the colour.</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
        {
            if (clearColor && RenderTexture.active != null) RenderTexture.active.Fill = backgroundColor;
        }
    }

    public class Light : Behaviour
    {
        public LightShadows shadows;
    }

    public static class RenderSettings
    {
        static RenderSettings() => StandIn.Resetting += () => sun = null;

        public static Light sun;
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
