// Stand-in for the art the app's game server serves (covers, thumbnails, profile pictures): a blank 2x2 white PNG made in code.
using System.Buffers.Binary;
using System.IO.Compression;
using System.Text;

namespace Server;

public static class Art
{
	public static readonly byte[] Png = MakePng(2, 2);
	// Stored without compression: the book viewer takes a large cover under 5 KB for "no image".
	public static readonly byte[] LargePng = MakePng(48, 64, CompressionLevel.NoCompression);

	// The cover container CacheManager unpacks: gzip of three 4-byte big-endian sizes [front, side, spine], then the three images.
	public static byte[] CoverGZip()
	{
		var raw = new MemoryStream();
		var size = new byte[4];
		BinaryPrimitives.WriteInt32BigEndian(size, Png.Length);
		for (int i = 0; i < 3; i++) raw.Write(size);
		for (int i = 0; i < 3; i++) raw.Write(Png);
		var zipped = new MemoryStream();
		using (var gz = new GZipStream(zipped, CompressionLevel.Optimal, true)) raw.WriteTo(gz);
		return zipped.ToArray();
	}

	static byte[] MakePng(int w, int h, CompressionLevel level = CompressionLevel.Optimal)
	{
		var pixels = new MemoryStream();
		using (var z = new ZLibStream(pixels, level, true))
			for (int y = 0; y < h; y++)
			{
				z.WriteByte(0);	// filter: none
				for (int x = 0; x < w * 3; x++) z.WriteByte(255);
			}
		var header = new byte[13];
		BinaryPrimitives.WriteInt32BigEndian(header, w);
		BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), h);
		header[8] = 8;	// bit depth
		header[9] = 2;	// RGB
		var png = new MemoryStream();
		png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
		Chunk(png, "IHDR", header);
		Chunk(png, "IDAT", pixels.ToArray());
		Chunk(png, "IEND", new byte[0]);
		return png.ToArray();
	}

	static void Chunk(Stream png, string type, byte[] data)
	{
		var word = new byte[4];
		BinaryPrimitives.WriteInt32BigEndian(word, data.Length);
		png.Write(word);
		byte[] typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
		png.Write(typed);
		BinaryPrimitives.WriteUInt32BigEndian(word, Crc32(typed));
		png.Write(word);
	}

	static uint Crc32(byte[] bytes)
	{
		uint c = 0xFFFFFFFF;
		foreach (byte b in bytes)
		{
			c ^= b;
			for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
		}
		return ~c;
	}
}
