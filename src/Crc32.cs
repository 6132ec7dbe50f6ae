/// <summary>
/// The standard CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320) of a map file's bytes. Host
/// and clients compare it to make sure they play the same map.
/// </summary>
public static class Crc32
{
	private static uint[] table;

	public static uint CountCrc(byte[] data)
	{
		if (table == null)
		{
			uint[] t = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				}
				t[i] = c;
			}
			table = t;
		}

		uint crc = 0xFFFFFFFFu;
		for (int i = 0; i < data.Length; i++)
		{
			crc = table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
		}
		return crc ^ 0xFFFFFFFFu;
	}
}
