// Stand-in for Unity's textures (UnityEngine): Texture, Texture2D (keeps real pixels in its raw format; no GPU;
// a texture asset is read from a PNG as Unity imports one),
// RenderTexture (size only; nothing is ever rendered into it), TextureFormat, RenderTextureFormat,
// TextureWrapMode, Graphics (Blit draws nothing) and UnityException.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
    /// <summary>
    /// Texture2D keeps every mip level in one byte array, level 0 first, each level half the size
    /// of the one before and never smaller than 1x1. Pixel reads and writes convert between Color32
    /// and the format's byte layout, and Apply rebuilds the lower levels from level 0. Pixel access
    /// works only for formats of 1, 3 or 4 bytes per pixel; the others throw.
    /// </summary>
    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19,
        RGBAFloat = 20, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34, ETC2_RGB = 45, ETC2_RGBA8 = 47,
        ASTC_4x4 = 48, RG16 = 62, R8 = 63
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11, R8 = 16, RGB565 = 4
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public class Texture : Object
    {
        internal int _width;
        internal int _height;

        public int width => _width;
        public int height => _height;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public class Texture2D : Texture
    {
        private byte[] _data;

        // A blank asset (what an asset reference written as a name becomes): 1x1, transparent.
        internal Texture2D() : this(1, 1, TextureFormat.RGBA32, false) { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width < 0 || height < 0)
            {
                throw new UnityException($"Failed to create texture because of invalid parameters ({width}x{height})");
            }
            _width = width;
            _height = height;
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
            _data = new byte[RawSize()];
        }

        // A texture asset from its PNG, as Unity imports one: RGBA32 with its mip chain, rows bottom to top.
        internal static Texture2D ReadPng(string name, byte[] png)
        {
            var image = StbImageSharp.ImageResult.FromMemory(png, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            var texture = new Texture2D(image.Width, image.Height) { name = name };
            int row = image.Width * 4;
            for (int y = 0; y < image.Height; y++)
            {
                Buffer.BlockCopy(image.Data, (image.Height - 1 - y) * row, texture._data, y * row, row);
            }
            texture.Apply();
            return texture;
        }

        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }

        // Bytes per pixel for the uncompressed formats; 0 for block-compressed ones.
        internal static int BytesPerPixel(TextureFormat f)
        {
            switch (f)
            {
                case TextureFormat.Alpha8:
                case TextureFormat.R8:
                    return 1;
                case TextureFormat.ARGB4444:
                case TextureFormat.RGBA4444:
                case TextureFormat.RGB565:
                case TextureFormat.R16:
                case TextureFormat.RHalf:
                case TextureFormat.RG16:
                    return 2;
                case TextureFormat.RGB24:
                    return 3;
                case TextureFormat.RGBA32:
                case TextureFormat.ARGB32:
                case TextureFormat.BGRA32:
                case TextureFormat.RGHalf:
                case TextureFormat.RFloat:
                    return 4;
                case TextureFormat.RGBAHalf:
                case TextureFormat.RGFloat:
                    return 8;
                case TextureFormat.RGBAFloat:
                    return 16;
                default:
                    return 0;
            }
        }

        private static int LevelSize(TextureFormat f, int w, int h)
        {
            int bpp = BytesPerPixel(f);
            if (bpp > 0)
            {
                return w * h * bpp;
            }
            int blocks = ((w + 3) / 4) * ((h + 3) / 4);
            switch (f)
            {
                case TextureFormat.PVRTC_RGB4:
                case TextureFormat.PVRTC_RGBA4:
                    return Math.Max(w, 8) * Math.Max(h, 8) / 2;
                case TextureFormat.DXT1:
                case TextureFormat.ETC_RGB4:
                case TextureFormat.ETC2_RGB:
                    return blocks * 8;
                default:
                    return blocks * 16;
            }
        }

        private int LevelWidth(int level) => Math.Max(1, _width >> level);
        private int LevelHeight(int level) => Math.Max(1, _height >> level);

        private int LevelOffset(int level)
        {
            int offset = 0;
            for (int i = 0; i < level; i++)
            {
                offset += LevelSize(format, LevelWidth(i), LevelHeight(i));
            }
            return offset;
        }

        private int RawSize() => LevelOffset(mipmapCount);

        public void LoadRawTextureData(byte[] data)
        {
            if (data == null || data.Length != _data.Length)
            {
                throw new UnityException(data == null || data.Length < _data.Length
                    ? "LoadRawTextureData: not enough data provided (will result in overread)."
                    : "LoadRawTextureData: too much data provided.");
            }
            Buffer.BlockCopy(data, 0, _data, 0, data.Length);
        }

        public byte[] GetRawTextureData() => (byte[])_data.Clone();

        private void CheckReadable()
        {
            if (BytesPerPixel(format) == 0 || BytesPerPixel(format) == 2 || BytesPerPixel(format) > 4)
            {
                throw new UnityException($"Unsupported texture format for pixel access in the stand-in: {format}");
            }
        }

        private void CheckLevel(int level)
        {
            if (level < 0 || level >= mipmapCount)
            {
                throw new ArgumentException($"Invalid mip level {level} (texture has {mipmapCount})");
            }
        }

        private Color32 Read(int offset)
        {
            var d = _data;
            switch (format)
            {
                case TextureFormat.Alpha8: return new Color32(255, 255, 255, d[offset]);
                case TextureFormat.R8: return new Color32(d[offset], 0, 0, 255);
                case TextureFormat.RGB24: return new Color32(d[offset], d[offset + 1], d[offset + 2], 255);
                case TextureFormat.ARGB32: return new Color32(d[offset + 1], d[offset + 2], d[offset + 3], d[offset]);
                case TextureFormat.BGRA32: return new Color32(d[offset + 2], d[offset + 1], d[offset], d[offset + 3]);
                default: return new Color32(d[offset], d[offset + 1], d[offset + 2], d[offset + 3]);
            }
        }

        private void Write(int offset, Color32 c)
        {
            var d = _data;
            switch (format)
            {
                case TextureFormat.Alpha8: d[offset] = c.a; break;
                case TextureFormat.R8: d[offset] = c.r; break;
                case TextureFormat.RGB24: d[offset] = c.r; d[offset + 1] = c.g; d[offset + 2] = c.b; break;
                case TextureFormat.ARGB32: d[offset] = c.a; d[offset + 1] = c.r; d[offset + 2] = c.g; d[offset + 3] = c.b; break;
                case TextureFormat.BGRA32: d[offset] = c.b; d[offset + 1] = c.g; d[offset + 2] = c.r; d[offset + 3] = c.a; break;
                default: d[offset] = c.r; d[offset + 1] = c.g; d[offset + 2] = c.b; d[offset + 3] = c.a; break;
            }
        }

        // Rows run bottom to top, as in Unity.
        public Color32[] GetPixels32(int miplevel = 0)
        {
            CheckReadable();
            CheckLevel(miplevel);
            int w = LevelWidth(miplevel), h = LevelHeight(miplevel), bpp = BytesPerPixel(format), offset = LevelOffset(miplevel);
            var result = new Color32[w * h];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = Read(offset + i * bpp);
            }
            return result;
        }

        public void SetPixels32(Color32[] colors, int miplevel = 0)
        {
            CheckReadable();
            CheckLevel(miplevel);
            int w = LevelWidth(miplevel), h = LevelHeight(miplevel), bpp = BytesPerPixel(format), offset = LevelOffset(miplevel);
            if (colors == null || colors.Length != w * h)
            {
                throw new UnityException("SetPixels32 called with invalid number of pixels in the array");
            }
            for (int i = 0; i < colors.Length; i++)
            {
                Write(offset + i * bpp, colors[i]);
            }
        }

        // Rebuilds the smaller mip levels from level 0 (box filter) when asked to.
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            // makeNoLongerReadable is ignored in this stub, so pixels stay readable afterwards,
            // unlike Unity, where true drops the CPU copy and later reads throw; nothing is
            // uploaded anywhere.
            if (!updateMipmaps || mipmapCount == 1 || BytesPerPixel(format) == 0 || BytesPerPixel(format) == 2 || BytesPerPixel(format) > 4)
            {
                return;
            }
            var prev = GetPixels32(0);
            for (int level = 1; level < mipmapCount; level++)
            {
                int pw = LevelWidth(level - 1), ph = LevelHeight(level - 1), w = LevelWidth(level), h = LevelHeight(level);
                var cur = new Color32[w * h];
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        int r = 0, g = 0, b = 0, a = 0, n = 0;
                        for (int dy = 0; dy < 2; dy++)
                        {
                            for (int dx = 0; dx < 2; dx++)
                            {
                                int sx = Math.Min(x * 2 + dx, pw - 1), sy = Math.Min(y * 2 + dy, ph - 1);
                                var c = prev[sy * pw + sx];
                                r += c.r; g += c.g; b += c.b; a += c.a; n++;
                            }
                        }
                        cur[y * w + x] = new Color32((byte)(r / n), (byte)(g / n), (byte)(b / n), (byte)(a / n));
                    }
                }
                SetPixels32(cur, level);
                prev = cur;
            }
        }

        // Reading from the screen or a render texture: nothing was rendered, so the region becomes blank.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            CheckReadable();
            int w = (int)source.width, h = (int)source.height, bpp = BytesPerPixel(format);
            // Only level 0 is cleared and recalculateMipMaps is ignored, so lower mip levels keep
            // their old pixels, unlike Unity, which rebuilds them when that flag is true.
            for (int y = Math.Max(0, destY); y < Math.Min(_height, destY + h); y++)
            {
                for (int x = Math.Max(0, destX); x < Math.Min(_width, destX + w); x++)
                {
                    Write((y * _width + x) * bpp, new Color32(0, 0, 0, 0));
                }
            }
        }

        // PNG of level 0 (RGBA, or RGB for formats without alpha); top row first as PNG wants.
        public byte[] EncodeToPNG()
        {
            var pixels = GetPixels32(0);
            bool alpha = format != TextureFormat.RGB24 && format != TextureFormat.R8;
            int comps = alpha ? 4 : 3;
            var bytes = new byte[_width * _height * comps];
            for (int y = 0; y < _height; y++)
            {
                int src = (_height - 1 - y) * _width;
                for (int x = 0; x < _width; x++)
                {
                    var c = pixels[src + x];
                    int o = (y * _width + x) * comps;
                    bytes[o] = c.r;
                    bytes[o + 1] = c.g;
                    bytes[o + 2] = c.b;
                    if (alpha)
                    {
                        bytes[o + 3] = c.a;
                    }
                }
            }
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WritePng(bytes, _width, _height, alpha ? ColorComponents.RedGreenBlueAlpha : ColorComponents.RedGreenBlue, stream);
                return stream.ToArray();
            }
        }
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> _pool = new List<RenderTexture>();

        internal RenderTexture() : this(256, 256, 0) { }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            _width = width;
            _height = height;
            this.depth = depth;
            this.format = format;
        }

        /// <summary>
        /// Setting active changes nothing else in this stub; ReadPixels never reads from it, unlike
        /// Unity.
        /// </summary>
        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        /// <summary>
        /// Always reports success without allocating anything, unlike Unity, which creates the GPU
        /// resource and can return false.
        /// </summary>
        public bool Create() => true;

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            // Released textures stay in this pool for good and are handed back only on an exact
            // match of size, depth and format; Unity also frees temporaries left unused for a few
            // frames.
            for (int i = 0; i < _pool.Count; i++)
            {
                var rt = _pool[i];
                if (rt != null && rt.width == width && rt.height == height && rt.depth == depthBuffer && rt.format == format)
                {
                    _pool.RemoveAt(i);
                    return rt;
                }
            }
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !_pool.Contains(temp))
            {
                _pool.Add(temp);
            }
        }
    }

    // Nothing is drawn.
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
        public static void Blit(Texture source, Material mat, int pass = -1) { }
    }
}
