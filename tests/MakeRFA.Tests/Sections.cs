using System;
using System.IO;
using System.Linq;
using IronCompress;
using Xunit;

namespace MakeRFA.Tests
{
	// Reads a block of sections, as Compressor and UnCompressedFile write it, and decodes every
	// section with a real LZO1X decoder.
	static class Sections
	{
		static readonly Iron s_Iron = new Iron();

		public static int[] Sizes(byte[] block)
		{
			return Enumerable.Range(0, BitConverter.ToInt32(block, 0)).Select(i => BitConverter.ToInt32(block, 8 + i * 12)).ToArray();
		}

		public static byte[] Decode(byte[] block)
		{
			int count = BitConverter.ToInt32(block, 0);
			int data = 4 + count * 12;
			MemoryStream result = new MemoryStream();
			for (int i = 0; i < count; i++)
			{
				int compressed = BitConverter.ToInt32(block, 4 + i * 12);
				int uncompressed = BitConverter.ToInt32(block, 8 + i * 12);
				int location = BitConverter.ToInt32(block, 12 + i * 12);
				using (IronCompressResult decoded = s_Iron.Decompress(Codec.LZO, block.AsSpan(data + location, compressed), uncompressed))
					result.Write(decoded.AsSpan());
				// The last section ends the block.
				if (i == count - 1) Assert.Equal(block.Length, data + location + compressed);
			}
			return result.ToArray();
		}
	}
}
