// Stand-in for the Unity engine's Texture2D (UnityEngine): real pixels, PNG/JPEG decoding (StbImageSharp) and PNG encoding (StbImageWriteSharp).
using System;
using System.IO;

namespace UnityEngine
{
	public class Texture2D : Texture
	{
		Color32[] pixels;
		public TextureFormat format;
		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		/// <summary>
		/// The mipmap flag is ignored and no mip levels are kept.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.format = format;
			Resize(width, height);
		}
		public override int width { get; set; }
		public override int height { get; set; }

		public bool Resize(int w, int h) { width = w; height = h; pixels = new Color32[w * h]; return true; }

		/// <summary>Decodes PNG or JPEG bytes; rows are stored bottom-up as in Unity.</summary>
		public bool LoadImage(byte[] data)
		{
			StbImageSharp.ImageResult img;
			try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { Resize(8, 8); for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(255, 0, 255, 255); return false; }
			Resize(img.Width, img.Height);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					int s = ((height - 1 - y) * width + x) * 4;
					pixels[y * width + x] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
				}
			return true;
		}

		public byte[] EncodeToPNG()
		{
			byte[] raw = new byte[width * height * 4];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[y * width + x];
					int d = ((height - 1 - y) * width + x) * 4;
					raw[d] = c.r; raw[d + 1] = c.g; raw[d + 2] = c.b; raw[d + 3] = c.a;
				}
			using (MemoryStream m = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WritePng(raw, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, m);
				return m.ToArray();
			}
		}

		public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
		/// <summary>
		/// Picks the nearest pixel instead of blending the four around the point as Unity does.
		/// </summary>
		public Color GetPixelBilinear(float u, float v) { return GetPixel((int)(u * (width - 1) + 0.5f), (int)(v * (height - 1) + 0.5f)); }
		public Color[] GetPixels() { return GetPixels(0, 0, width, height); }
		public Color[] GetPixels(int x, int y, int w, int h)
		{
			Color[] r = new Color[w * h];
			for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) r[j * w + i] = GetPixel(x + i, y + j);
			return r;
		}
		public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
		public void SetPixels(Color[] c) { SetPixels(0, 0, width, height, c); }
		public void SetPixels(int x, int y, int w, int h, Color[] c)
		{
			for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) SetPixel(x + i, y + j, c[j * w + i]);
		}
		/// <summary>Reads from the screen or the active RenderTexture: blank, as there is no renderer.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int j = 0; j < (int)source.height; j++) for (int i = 0; i < (int)source.width; i++) SetPixel(destX + i, destY + j, Color.black);
		}
		/// <summary>
		/// Pixels written by SetPixel are already the ones GetPixel and EncodeToPNG read, so Apply
		/// has nothing to upload, whereas Unity sends them to the GPU.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
	}
}
