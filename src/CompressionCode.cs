namespace MakeRFA
{
	public partial class UnCompressedFile
	{
		private partial class CompressionCode
		{
			private void WriteDNCC(byte [] outdata, ref int outpos, int dncc)
			{
				// The two offset bytes are already in place; up to 3 following literals fit in the
				// low two bits of the first one.
				if (dncc < 4)
				{
					outdata[outpos] |= (byte)dncc;
					outpos += 2;
					return;
				}

				outpos += 2;
				// Longer runs get a code of their own: length - 3 in one byte up to 18, else a zero
				// byte and length - 18, with each full 255 spilled into an extra zero byte.
				if (dncc <= 18)
				{
					outdata[outpos++] = (byte)(dncc - 3);
					return;
				}

				outdata[outpos++] = 0;
				dncc -= 18;
				while (dncc > 255)
				{
					outdata[outpos++] = 0;
					dncc -= 255;
				}
				outdata[outpos++] = (byte)dncc;
			}
		}
	}
}
