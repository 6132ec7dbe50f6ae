// Stand-in for Unity's textures (Texture, Texture2D, RenderTexture) and Sprite. A stand-in, not the engine:
// Texture2D keeps its pixels in memory, and EncodeToPNG / LoadImage really encode and decode PNG data.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
	public enum FilterMode { Bilinear = 1, Trilinear = 2 }
	public enum RenderTextureFormat { ARGB32 = 0, Default = 7, DefaultHDR = 9 }

	public partial class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
	}

	public partial class Texture2D : Texture
	{
		private Color[] pixels;
		private int w, h;
		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
		/// <summary>
		/// The mipChain and linear arguments are ignored, so this texture holds a single level of
		/// pixels. In Unity, mipChain set to true builds mipmap levels, and linear marks the data
		/// as not sRGB.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			format = textureFormat;
			Allocate(width, height);
		}

		private void Allocate(int width, int height)
		{
			w = Math.Max(1, width);
			h = Math.Max(1, height);
			pixels = new Color[w * h];
		}

		public override int width { get { return w; } set { } }
		public override int height { get { return h; } set { } }

		private static Texture2D black;
		public static Texture2D blackTexture
		{
			get
			{
				if (black == null)
				{
					black = new Texture2D(4, 4, TextureFormat.RGBA32, false);
					for (int i = 0; i < black.pixels.Length; i++) black.pixels[i] = new Color(0f, 0f, 0f, 0f);
				}
				return black;
			}
		}

		private int Index(int x, int y)
		{
			if (wrapMode == TextureWrapMode.Repeat)
			{
				x = ((x % w) + w) % w;
				y = ((y % h) + h) % h;
			}
			else
			{
				x = x < 0 ? 0 : (x >= w ? w - 1 : x);
				y = y < 0 ? 0 : (y >= h ? h - 1 : y);
			}
			return y * w + x;
		}

		public Color GetPixel(int x, int y) { return pixels[Index(x, y)]; }
		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= w || y >= h) return;
			pixels[y * w + x] = color;
		}

		public Color GetPixelBilinear(float u, float v)
		{
			float fx = u * w - 0.5f, fy = v * h - 0.5f;
			int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
			float tx = fx - x0, ty = fy - y0;
			Color a = Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
			Color b = Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
			return Lerp(a, b, ty);
		}

		private static Color Lerp(Color a, Color b, float t)
		{
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}

		public Color[] GetPixels() { return (Color[])pixels.Clone(); }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > w || y + blockHeight > h)
				throw new ArgumentException("Texture rectangle is out of bounds");
			Color[] result = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				Array.Copy(pixels, (y + j) * w + x, result, j * blockWidth, blockWidth);
			return result;
		}

		public void SetPixels(Color[] colors)
		{
			if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height");
			Array.Copy(colors, pixels, pixels.Length);
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least blockWidth*blockHeight");
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}

		/// <summary>
		/// The pixels exist only in this array, so there is nothing to upload, and this does
		/// nothing. In Unity, Apply copies the changed pixels to the GPU, and rendering sees a
		/// change only after that call.
		/// </summary>
		public void Apply() { }

		// Nothing is rendered, so the active render target holds no picture: the read area becomes transparent black.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int j = 0; j < (int)source.height; j++)
				for (int i = 0; i < (int)source.width; i++)
					SetPixel(destX + i, destY + j, new Color(0f, 0f, 0f, 0f));
		}

		public void LoadRawTextureData(byte[] data)
		{
			if (data == null) throw new ArgumentNullException("data");
			int bpp = format == TextureFormat.RGB24 ? 3 : 4;
			if (data.Length < w * h * bpp) throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
			for (int i = 0; i < w * h; i++)
			{
				int o = i * bpp;
				if (format == TextureFormat.RGB24) pixels[i] = Px(data[o], data[o + 1], data[o + 2], 255);
				else if (format == TextureFormat.ARGB32) pixels[i] = Px(data[o + 1], data[o + 2], data[o + 3], data[o]);
				else pixels[i] = Px(data[o], data[o + 1], data[o + 2], data[o + 3]);
			}
		}

		private static Color Px(byte r, byte g, byte b, byte a) { return new Color(r / 255f, g / 255f, b / 255f, a / 255f); }
		private static byte B(float v) { return (byte)(v <= 0f ? 0 : v >= 1f ? 255 : (int)Math.Round(v * 255f)); }

		public byte[] EncodeToPNG()
		{
			bool alpha = format != TextureFormat.RGB24;
			int bpp = alpha ? 4 : 3;
			byte[] raw = new byte[(w * bpp + 1) * h];
			int p = 0;
			for (int row = h - 1; row >= 0; row--)
			{
				raw[p++] = 0;
				for (int x = 0; x < w; x++)
				{
					Color c = pixels[row * w + x];
					raw[p++] = B(c.r); raw[p++] = B(c.g); raw[p++] = B(c.b);
					if (alpha) raw[p++] = B(c.a);
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] ihdr = new byte[13];
			WriteBE(ihdr, 0, w); WriteBE(ihdr, 4, h);
			ihdr[8] = 8; ihdr[9] = (byte)(alpha ? 6 : 2);
			WriteChunk(png, "IHDR", ihdr);
			MemoryStream z = new MemoryStream();
			using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
			WriteChunk(png, "IDAT", z.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		// JPEG is not rebuilt; the image is stored losslessly as PNG data, which LoadImage reads back.
		public byte[] EncodeToJPG() { return EncodeToPNG(); }

		public bool LoadImage(byte[] data) { return LoadImage(data, false); }
		/// <summary>
		/// markNonReadable is ignored, so the pixels stay readable. The format is also left as it
		/// was. In Unity, markNonReadable set to true drops the CPU copy, and a loaded image sets
		/// the format: RGB24 for JPG, ARGB32 for PNG. Here, a PNG that is interlaced or has
		/// channels other than 8 bits is refused, except a palette image below 8 bits.
		/// </summary>
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			if (data == null || data.Length < 8) return false;
			if (data[0] == 137 && data[1] == 80 && data[2] == 78 && data[3] == 71) return DecodePng(data);
			if (data[0] == 0xFF && data[1] == 0xD8) return DecodeJpegSize(data);
			return false;
		}

		private static void WriteBE(byte[] b, int o, int v)
		{
			b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
		}

		private static int ReadBE(byte[] b, int o) { return (b[o] << 24) | (b[o + 1] << 16) | (b[o + 2] << 8) | b[o + 3]; }

		private static uint[] crcTable;
		private static uint Crc(byte[] type, byte[] data)
		{
			if (crcTable == null)
			{
				uint[] t = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					t[n] = c;
				}
				crcTable = t;
			}
			uint crc = 0xFFFFFFFFu;
			foreach (byte x in type) crc = crcTable[(crc ^ x) & 0xFF] ^ (crc >> 8);
			foreach (byte x in data) crc = crcTable[(crc ^ x) & 0xFF] ^ (crc >> 8);
			return crc ^ 0xFFFFFFFFu;
		}

		private static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] len = new byte[4]; WriteBE(len, 0, data.Length);
			byte[] t = System.Text.Encoding.ASCII.GetBytes(type);
			s.Write(len, 0, 4); s.Write(t, 0, 4); s.Write(data, 0, data.Length);
			byte[] crc = new byte[4]; WriteBE(crc, 0, (int)Crc(t, data));
			s.Write(crc, 0, 4);
		}

		private bool DecodePng(byte[] data)
		{
			int pos = 8, pw = 0, ph = 0, depth = 0, ctype = 0, interlace = 0;
			byte[] palette = null, trns = null;
			MemoryStream idat = new MemoryStream();
			while (pos + 8 <= data.Length)
			{
				int len = ReadBE(data, pos);
				string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
				int body = pos + 8;
				if (len < 0 || body + len > data.Length) return false;
				if (type == "IHDR")
				{
					pw = ReadBE(data, body); ph = ReadBE(data, body + 4);
					depth = data[body + 8]; ctype = data[body + 9]; interlace = data[body + 12];
				}
				else if (type == "PLTE") { palette = new byte[len]; Array.Copy(data, body, palette, 0, len); }
				else if (type == "tRNS") { trns = new byte[len]; Array.Copy(data, body, trns, 0, len); }
				else if (type == "IDAT") idat.Write(data, body, len);
				else if (type == "IEND") break;
				pos = body + len + 4;
			}
			if (pw <= 0 || ph <= 0 || interlace != 0 || (depth != 8 && !(ctype == 3 && depth < 8))) return false;
			int channels = ctype == 0 ? 1 : ctype == 2 ? 3 : ctype == 3 ? 1 : ctype == 4 ? 2 : ctype == 6 ? 4 : 0;
			if (channels == 0) return false;
			int bitsPerPixel = channels * depth;
			int stride = (pw * bitsPerPixel + 7) / 8;
			int bpp = Math.Max(1, bitsPerPixel / 8);
			byte[] raw;
			try
			{
				idat.Position = 0;
				MemoryStream outp = new MemoryStream();
				using (ZLibStream zs = new ZLibStream(idat, CompressionMode.Decompress)) zs.CopyTo(outp);
				raw = outp.ToArray();
			}
			catch (InvalidDataException) { return false; }
			if (raw.Length < (stride + 1) * ph) return false;
			byte[] prev = new byte[stride], cur = new byte[stride];
			Allocate(pw, ph);
			for (int y = 0; y < ph; y++)
			{
				int f = raw[y * (stride + 1)];
				Array.Copy(raw, y * (stride + 1) + 1, cur, 0, stride);
				for (int i = 0; i < stride; i++)
				{
					int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
					int v = cur[i];
					switch (f)
					{
						case 1: v += a; break;
						case 2: v += b; break;
						case 3: v += (a + b) >> 1; break;
						case 4:
							int pp = a + b - c, pa = Math.Abs(pp - a), pb = Math.Abs(pp - b), pc = Math.Abs(pp - c);
							v += (pa <= pb && pa <= pc) ? a : (pb <= pc ? b : c);
							break;
					}
					cur[i] = (byte)v;
				}
				int row = ph - 1 - y;
				for (int x = 0; x < pw; x++)
				{
					Color col;
					if (ctype == 3)
					{
						int idx = depth == 8 ? cur[x] : (cur[x * depth / 8] >> (8 - depth - (x * depth % 8))) & ((1 << depth) - 1);
						byte r = 0, g = 0, bl = 0, al = 255;
						if (palette != null && idx * 3 + 2 < palette.Length) { r = palette[idx * 3]; g = palette[idx * 3 + 1]; bl = palette[idx * 3 + 2]; }
						if (trns != null && idx < trns.Length) al = trns[idx];
						col = Px(r, g, bl, al);
					}
					else
					{
						int o = x * channels;
						if (ctype == 0) col = Px(cur[o], cur[o], cur[o], 255);
						else if (ctype == 4) col = Px(cur[o], cur[o], cur[o], cur[o + 1]);
						else if (ctype == 2) col = Px(cur[o], cur[o + 1], cur[o + 2], 255);
						else col = Px(cur[o], cur[o + 1], cur[o + 2], cur[o + 3]);
					}
					pixels[row * pw + x] = col;
				}
				byte[] t = prev; prev = cur; cur = t;
			}
			return true;
		}

		// JPEG pictures are not decoded: the texture takes the picture's size from its frame header and is grey.
		private bool DecodeJpegSize(byte[] data)
		{
			int pos = 2;
			while (pos + 4 <= data.Length)
			{
				if (data[pos] != 0xFF) { pos++; continue; }
				int marker = data[pos + 1];
				if (marker == 0xFF) { pos++; continue; }
				if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { pos += 2; continue; }
				int len = (data[pos + 2] << 8) | data[pos + 3];
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
				{
					if (pos + 9 > data.Length) return false;
					int jh = (data[pos + 5] << 8) | data[pos + 6];
					int jw = (data[pos + 7] << 8) | data[pos + 8];
					if (jw <= 0 || jh <= 0) return false;
					Allocate(jw, jh);
					for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color(0.5f, 0.5f, 0.5f, 1f);
					return true;
				}
				pos += 2 + len;
			}
			return false;
		}
	}

	public partial class RenderTexture : Texture
	{
		private static readonly List<RenderTexture> pool = new List<RenderTexture>();
		public static RenderTexture active { get; set; }
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public int antiAliasing { get; set; } = 1;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width; this.height = height; this.depth = depth; this.format = format;
		}

		public void Release() { }

		/// <summary>
		/// readWrite is not compared when a pooled texture is matched. A released texture stays in
		/// the pool until a request takes it again. Unity also matches on readWrite and frees
		/// temporaries left unused for a few frames.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
		{
			for (int i = 0; i < pool.Count; i++)
			{
				RenderTexture t = pool[i];
				if (t.width == width && t.height == height && t.depth == depthBuffer && t.format == format && t.antiAliasing == antiAliasing)
				{
					pool.RemoveAt(i);
					return t;
				}
			}
			return new RenderTexture(width, height, depthBuffer, format) { antiAliasing = antiAliasing };
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null && !pool.Contains(temp)) pool.Add(temp);
		}
	}

	public sealed partial class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect { get { return rect; } }
		public Vector2 pivot { get; private set; }

		/// <summary>
		/// pixelsPerUnit is ignored, and this sprite keeps no such value. In Unity, it sets the
		/// sprite's pixelsPerUnit, which scales its size in world units.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };
		}
	}
}
