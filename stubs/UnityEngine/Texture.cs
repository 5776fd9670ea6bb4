// Stand-in for the Unity engine (UnityEngine.Texture, Texture2D and their enums): images held as plain pixel arrays, nothing is uploaded.
using System;

namespace UnityEngine
{
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, ETC_RGB4 = 34, ETC2_RGBA8 = 47 }

	public class Texture : Object
	{
		internal int w, h;
		public virtual int width { get => w; set => w = value; }
		public virtual int height { get => h; set => h = value; }
		public FilterMode filterMode { get; set; }
		public Texture() { }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;
		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { w = width; h = height; this.format = format; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear) : this(width, height, format, mipmap) { }

		// pixels start clear (blank)
		Color[] Px => pixels ?? (pixels = new Color[Math.Max(0, w * h)]);

		public Color GetPixel(int x, int y)
		{
			if (w <= 0 || h <= 0) return Color.clear;
			x = Mathf.Clamp(x, 0, w - 1); y = Mathf.Clamp(y, 0, h - 1);
			return Px[y * w + x];
		}
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < w && y < h) Px[y * w + x] = c; }
		public Color[] GetPixels() => (Color[])Px.Clone();
		public Color[] GetPixels(int miplevel) => GetPixels();
		public void SetPixels(Color[] colors)
		{
			if (colors == null || colors.Length < w * h) throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of data passed");
			Array.Copy(colors, Px, w * h);
		}
		public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);

		// raw bytes in the texture's format; Alpha8 is one alpha byte a pixel, RGBA32 four bytes, others keep blank pixels
		public void LoadRawTextureData(byte[] data)
		{
			if (format == TextureFormat.Alpha8)
			{
				for (int i = 0; i < w * h; i++) Px[i] = new Color(1f, 1f, 1f, data[i] / 255f);
			}
			else if (format == TextureFormat.RGBA32)
			{
				for (int i = 0; i < w * h; i++) Px[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
			}
		}
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }

		// Takes the image's size from a PNG header (JPEG and others keep the current size); pixels stay blank.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length == 0) return false;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
			{
				w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
				pixels = null;
			}
			return true;
		}
	}
}
