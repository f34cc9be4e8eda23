// Stand-in for the engine's Texture, Texture2D and their enums: sizes, settings and a pixel array; nothing reaches a GPU.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2,
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1,
		Mirror = 2,
		MirrorOnce = 3,
	}

	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7,
		R16 = 9,
		DXT1 = 10,
		DXT5 = 12,
		RGBA4444 = 13,
		BGRA32 = 14,
		RHalf = 15,
		RGHalf = 16,
		RGBAHalf = 17,
		RFloat = 18,
		RGFloat = 19,
		RGBAFloat = 20,
		YUY2 = 21,
		PVRTC_RGB2 = 30,
		PVRTC_RGBA2 = 31,
		PVRTC_RGB4 = 32,
		PVRTC_RGBA4 = 33,
		ETC_RGB4 = 34,
		ATC_RGB4 = 35,
		ATC_RGBA8 = 36,
		EAC_R = 41,
		EAC_R_SIGNED = 42,
		EAC_RG = 43,
		EAC_RG_SIGNED = 44,
		ETC2_RGB = 45,
		ETC2_RGBA1 = 46,
		ETC2_RGBA8 = 47,
	}

	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;

		public virtual int width
		{
			get { return m_Width; }
		}

		public virtual int height
		{
			get { return m_Height; }
		}

		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
		public int anisoLevel { get; set; } = 1;
		public float mipMapBias { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		TextureFormat m_Format;
		bool m_MipChain;
		bool m_Readable = true;
		Color[] m_Pixels;
		// the bytes LoadImage was given
		byte[] m_ImageData;
		// instance id the pixel array belongs to: a copy made by Instantiate takes its own before writing
		int m_PixelsOwner;

		public Texture2D(int width, int height)
			: this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
			: this(width, height, format, mipmap, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
		{
			m_Name = string.Empty;
			m_Width = Math.Max(0, width);
			m_Height = Math.Max(0, height);
			m_Format = format;
			m_MipChain = mipmap;
			m_Pixels = new Color[m_Width * m_Height];
			m_PixelsOwner = GetInstanceID();
		}

		void OwnPixels()
		{
			if (m_PixelsOwner == GetInstanceID())
				return;
			m_Pixels = (Color[])m_Pixels.Clone();
			m_PixelsOwner = GetInstanceID();
		}

		public TextureFormat format { get { return m_Format; } }

		public bool isReadable { get { return m_Readable; } }

		// the file LoadImage read, as it was given
		internal byte[] imageData { get { return m_ImageData; } }

		void CheckReadable()
		{
			if (!m_Readable)
				throw new UnityException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts. You can make the texture readable in the Texture Import Settings.");
		}

		// the pixel at (x, y) of mip level 0, by the wrap mode
		Color Texel(int x, int y)
		{
			if (m_Width == 0 || m_Height == 0)
				return Color.clear;
			if (wrapMode == TextureWrapMode.Repeat)
			{
				x = ((x % m_Width) + m_Width) % m_Width;
				y = ((y % m_Height) + m_Height) % m_Height;
			}
			else
			{
				x = Mathf.Clamp(x, 0, m_Width - 1);
				y = Mathf.Clamp(y, 0, m_Height - 1);
			}
			return m_Pixels[y * m_Width + x];
		}

		int MipWidth(int mip) { return Math.Max(1, m_Width >> mip); }
		int MipHeight(int mip) { return Math.Max(1, m_Height >> mip); }

		// mip levels above 0 are read as a box average of level 0
		Color MipTexel(int x, int y, int mip)
		{
			if (mip <= 0)
				return Texel(x, y);
			int f = 1 << mip;
			Color sum = Color.clear;
			int n = 0;
			for (int j = 0; j < f && y * f + j < m_Height; j++)
			{
				for (int i = 0; i < f && x * f + i < m_Width; i++)
				{
					sum += m_Pixels[(y * f + j) * m_Width + x * f + i];
					n++;
				}
			}
			return n == 0 ? Color.clear : sum / n;
		}

		public Color GetPixel(int x, int y)
		{
			CheckReadable();
			return Texel(x, y);
		}

		public Color GetPixel(int x, int y, int mipLevel)
		{
			CheckReadable();
			return MipTexel(x, y, mipLevel);
		}

		public void SetPixel(int x, int y, Color color)
		{
			CheckReadable();
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
				return;
			OwnPixels();
			m_Pixels[y * m_Width + x] = color;
		}

		public Color[] GetPixels() { return GetPixels(0); }

		public Color[] GetPixels(int miplevel)
		{
			return GetPixels(0, 0, MipWidth(miplevel), MipHeight(miplevel), miplevel);
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			return GetPixels(x, y, blockWidth, blockHeight, 0);
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel)
		{
			CheckReadable();
			int mw = MipWidth(miplevel), mh = MipHeight(miplevel);
			if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > mw || y + blockHeight > mh)
				throw new ArgumentException("Texture rectangle is out of bounds");
			Color[] r = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					r[j * blockWidth + i] = MipTexel(x + i, y + j, miplevel);
			return r;
		}

		public void SetPixels(Color[] colors) { SetPixels(colors, 0); }

		public void SetPixels(Color[] colors, int miplevel)
		{
			SetPixels(0, 0, MipWidth(miplevel), MipHeight(miplevel), colors, miplevel);
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			SetPixels(x, y, blockWidth, blockHeight, colors, 0);
		}

		// only mip level 0 is kept; writes to other levels are dropped, as Apply regenerates them
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel)
		{
			CheckReadable();
			if (colors == null)
				throw new ArgumentNullException("colors");
			int mw = MipWidth(miplevel), mh = MipHeight(miplevel);
			if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > mw || y + blockHeight > mh)
				throw new ArgumentException("Texture rectangle is out of bounds");
			if (colors.Length < blockWidth * blockHeight)
				throw new ArgumentException("Array size must be at least width*height");
			if (miplevel != 0)
				return;
			OwnPixels();
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					m_Pixels[(y + j) * m_Width + x + i] = colors[j * blockWidth + i];
		}

		public void Apply() { Apply(true, false); }
		public void Apply(bool updateMipmaps) { Apply(updateMipmaps, false); }

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
			// updateMipmaps is ignored: mip levels here are always averaged from level 0 when they
			// are read, whereas Unity recalculates them only on Apply(true).
			CheckReadable();
			if (makeNoLongerReadable)
				m_Readable = false;
		}

		public bool Resize(int width, int height)
		{
			return Resize(width, height, m_Format, m_MipChain);
		}

		// the contents after a resize are undefined in the engine; here they are cleared
		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
		{
			CheckReadable();
			m_Width = Math.Max(0, width);
			m_Height = Math.Max(0, height);
			m_Format = format;
			m_MipChain = hasMipMap;
			m_Pixels = new Color[m_Width * m_Height];
			return true;
		}

		// ---- image files ----

		public bool LoadImage(byte[] data) { return LoadImage(data, false); }

		// PNG: size and pixels (8-bit, non-interlaced) from the file; JPEG: size from its header, pixels left grey
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			if (data == null || data.Length == 0)
				return false;
			int w, h;
			Color[] pixels;
			if (ImageCodec.TryReadPng(data, out w, out h, out pixels))
			{
				m_Format = m_Format == TextureFormat.RGB24 ? TextureFormat.RGB24 : TextureFormat.ARGB32;
			}
			else if (ImageCodec.TryReadJpegSize(data, out w, out h))
			{
				pixels = new Color[w * h];
				for (int i = 0; i < pixels.Length; i++)
					pixels[i] = Color.gray;
				m_Format = TextureFormat.RGB24;
			}
			else
			{
				// what the engine shows for data it cannot read: a small red question mark image
				m_Width = 8;
				m_Height = 8;
				m_Pixels = new Color[64];
				for (int i = 0; i < 64; i++)
					m_Pixels[i] = Color.red;
				return false;
			}
			m_Width = w;
			m_Height = h;
			m_Pixels = pixels ?? new Color[w * h];
			m_ImageData = (byte[])data.Clone();
			m_Readable = !markNonReadable;
			return true;
		}

		public byte[] EncodeToPNG()
		{
			CheckReadable();
			return ImageCodec.WritePng(m_Width, m_Height, m_Pixels);
		}
	}

	// PNG reading/writing and the JPEG header scan behind Texture2D
	internal static class ImageCodec
	{
		static readonly byte[] s_PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };
		static uint[] s_CrcTable;

		static int ReadInt32BE(byte[] d, int o)
		{
			return (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];
		}

		static bool IsPng(byte[] data)
		{
			if (data.Length < 24)
				return false;
			for (int i = 0; i < 8; i++)
				if (data[i] != s_PngSignature[i])
					return false;
			return true;
		}

		// rows are stored top to bottom; the texture's row 0 is the bottom one
		internal static bool TryReadPng(byte[] data, out int width, out int height, out Color[] pixels)
		{
			width = height = 0;
			pixels = null;
			if (!IsPng(data))
				return false;
			width = ReadInt32BE(data, 16);
			height = ReadInt32BE(data, 20);
			if (width <= 0 || height <= 0)
				return false;
			int bitDepth = data[24], colorType = data[25], interlace = data[28];
			MemoryStream idat = new MemoryStream();
			byte[] palette = null, trns = null;
			int pos = 8;
			while (pos + 8 <= data.Length)
			{
				int len = ReadInt32BE(data, pos);
				if (len < 0 || pos + 12 + len > data.Length)
					break;
				string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
				if (type == "IDAT")
					idat.Write(data, pos + 8, len);
				else if (type == "PLTE")
				{
					palette = new byte[len];
					Array.Copy(data, pos + 8, palette, 0, len);
				}
				else if (type == "tRNS")
				{
					trns = new byte[len];
					Array.Copy(data, pos + 8, trns, 0, len);
				}
				else if (type == "IEND")
					break;
				pos += 12 + len;
			}
			int channels;
			switch (colorType)
			{
				case 0: channels = 1; break;
				case 2: channels = 3; break;
				case 3: channels = 1; break;
				case 4: channels = 2; break;
				case 6: channels = 4; break;
				default: return true;
			}
			// only 8-bit non-interlaced images are decoded; others keep their size with blank pixels
			if (bitDepth != 8 || interlace != 0)
				return true;
			try
			{
				int stride = width * channels;
				byte[] raw = new byte[(stride + 1) * height];
				idat.Position = 0;
				using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
				{
					int read = 0;
					while (read < raw.Length)
					{
						int n = z.Read(raw, read, raw.Length - read);
						if (n <= 0)
							break;
						read += n;
					}
				}
				byte[] prev = new byte[stride];
				byte[] cur = new byte[stride];
				Color[] px = new Color[width * height];
				for (int y = 0; y < height; y++)
				{
					int filter = raw[y * (stride + 1)];
					Array.Copy(raw, y * (stride + 1) + 1, cur, 0, stride);
					Unfilter(filter, cur, prev, channels);
					int row = height - 1 - y;
					for (int x = 0; x < width; x++)
					{
						int o = x * channels;
						Color c;
						switch (colorType)
						{
							case 0: c = new Color(cur[o] / 255f, cur[o] / 255f, cur[o] / 255f, 1f); break;
							case 2: c = new Color(cur[o] / 255f, cur[o + 1] / 255f, cur[o + 2] / 255f, 1f); break;
							case 3:
								{
									int idx = cur[o];
									if (palette != null && idx * 3 + 2 < palette.Length)
										c = new Color(palette[idx * 3] / 255f, palette[idx * 3 + 1] / 255f, palette[idx * 3 + 2] / 255f, trns != null && idx < trns.Length ? trns[idx] / 255f : 1f);
									else
										c = Color.clear;
									break;
								}
							case 4: c = new Color(cur[o] / 255f, cur[o] / 255f, cur[o] / 255f, cur[o + 1] / 255f); break;
							default: c = new Color(cur[o] / 255f, cur[o + 1] / 255f, cur[o + 2] / 255f, cur[o + 3] / 255f); break;
						}
						px[row * width + x] = c;
					}
					byte[] t = prev;
					prev = cur;
					cur = t;
				}
				pixels = px;
			}
			catch (InvalidDataException)
			{
				pixels = null;
			}
			return true;
		}

		static void Unfilter(int filter, byte[] cur, byte[] prev, int bpp)
		{
			for (int i = 0; i < cur.Length; i++)
			{
				int a = i >= bpp ? cur[i - bpp] : 0;
				int b = prev[i];
				int c = i >= bpp ? prev[i - bpp] : 0;
				int add;
				switch (filter)
				{
					case 1: add = a; break;
					case 2: add = b; break;
					case 3: add = (a + b) >> 1; break;
					case 4:
						{
							int p = a + b - c;
							int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
							add = pa <= pb && pa <= pc ? a : (pb <= pc ? b : c);
							break;
						}
					default: add = 0; break;
				}
				cur[i] = (byte)(cur[i] + add);
			}
		}

		// width and height from the first start-of-frame marker
		internal static bool TryReadJpegSize(byte[] data, out int width, out int height)
		{
			width = height = 0;
			if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
				return false;
			int pos = 2;
			while (pos + 4 <= data.Length)
			{
				if (data[pos] != 0xFF)
				{
					pos++;
					continue;
				}
				int marker = data[pos + 1];
				if (marker == 0xFF)
				{
					pos++;
					continue;
				}
				if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
				{
					pos += 2;
					continue;
				}
				if (marker == 0xD9 || marker == 0xDA)
					return false;
				int len = (data[pos + 2] << 8) | data[pos + 3];
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
				{
					if (pos + 9 > data.Length)
						return false;
					height = (data[pos + 5] << 8) | data[pos + 6];
					width = (data[pos + 7] << 8) | data[pos + 8];
					return width > 0 && height > 0;
				}
				pos += 2 + len;
			}
			return false;
		}

		internal static byte[] WritePng(int width, int height, Color[] pixels)
		{
			MemoryStream png = new MemoryStream();
			png.Write(s_PngSignature, 0, 8);
			byte[] ihdr = new byte[13];
			WriteInt32BE(ihdr, 0, width);
			WriteInt32BE(ihdr, 4, height);
			ihdr[8] = 8;	// bit depth
			ihdr[9] = 6;	// RGBA
			WriteChunk(png, "IHDR", ihdr);
			MemoryStream comp = new MemoryStream();
			using (ZLibStream z = new ZLibStream(comp, CompressionLevel.Optimal, true))
			{
				byte[] row = new byte[width * 4 + 1];
				for (int y = height - 1; y >= 0; y--)
				{
					row[0] = 0;
					for (int x = 0; x < width; x++)
					{
						Color32 c = pixels[y * width + x];
						row[1 + x * 4] = c.r;
						row[2 + x * 4] = c.g;
						row[3 + x * 4] = c.b;
						row[4 + x * 4] = c.a;
					}
					z.Write(row, 0, row.Length);
				}
			}
			WriteChunk(png, "IDAT", comp.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void WriteInt32BE(byte[] d, int o, int v)
		{
			d[o] = (byte)(v >> 24);
			d[o + 1] = (byte)(v >> 16);
			d[o + 2] = (byte)(v >> 8);
			d[o + 3] = (byte)v;
		}

		static void WriteChunk(Stream s, string type, byte[] body)
		{
			byte[] len = new byte[4];
			WriteInt32BE(len, 0, body.Length);
			s.Write(len, 0, 4);
			byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
			s.Write(typeBytes, 0, 4);
			s.Write(body, 0, body.Length);
			uint crc = Crc(Crc(0xFFFFFFFFu, typeBytes), body) ^ 0xFFFFFFFFu;
			byte[] c = new byte[4];
			WriteInt32BE(c, 0, (int)crc);
			s.Write(c, 0, 4);
		}

		static uint Crc(uint crc, byte[] data)
		{
			if (s_CrcTable == null)
			{
				uint[] t = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					t[n] = c;
				}
				s_CrcTable = t;
			}
			foreach (byte b in data)
				crc = s_CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return crc;
		}
	}
}
