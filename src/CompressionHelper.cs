using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

/// <summary>
/// Turns bytes into a deflated, Base64 text (for PlayerPrefs, network strings and the preview images
/// inside map and save files) and back.
/// </summary>
public static class CompressionHelper
{
	public static string Compress(byte[] data)
	{
		using (MemoryStream compressedStream = new MemoryStream())
		{
			using (DeflaterOutputStream deflater = new DeflaterOutputStream(compressedStream))
			{
				deflater.IsStreamOwner = false;
				deflater.Write(data, 0, data.Length);
				deflater.Finish();
			}
			return Convert.ToBase64String(compressedStream.ToArray());
		}
	}

	public static byte[] Decompress(string data)
	{
		using (MemoryStream compressedStream = new MemoryStream(Convert.FromBase64String(data)))
		{
			using (InflaterInputStream inflater = new InflaterInputStream(compressedStream))
			{
				using (MemoryStream output = new MemoryStream())
				{
					inflater.CopyTo(output);
					return output.ToArray();
				}
			}
		}
	}
}
