namespace MacMBoxExport
{
	/// <summary>
	/// The CRC-32 of ZIP (polynomial 0xEDB88320, reflected, start and final XOR 0xFFFFFFFF).
	/// </summary>
	public static class Crc32
	{
		static readonly uint[] Table = MakeTable();

		static uint[] MakeTable()
		{
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				}
				table[i] = c;
			}
			return table;
		}

		public static uint CountCrc(byte[] data)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in data)
			{
				crc = Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
			}
			return crc ^ 0xFFFFFFFFu;
		}
	}
}
