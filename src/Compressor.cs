/*
 * Wraps a file in the sectioned archive layout without shrinking it. CompressFile reads the whole
 * file and cuts it into 32768-byte sections. CompressSection stores each section as one literal
 * run: a length code from PutFirstDNCC, the raw bytes, then the end code 17, 0, 0. The section
 * table is then written ahead of the data as a count and three ints per section, with
 * m_OutPosition shared as the running write offset.
 */
using System;
using System.IO;

namespace MakeRFA
{
	public class Compressor
	{
		private class CompressedSectionInfo
		{
			public int CompressedSize;
			public int UncompressedSize;
			public int StartingLocation;
		}

		private FileStream m_FileStream;
		private byte[] m_InputBuffer;
		private int m_InPosition;
		private int m_OutPosition;
		private CompressedSectionInfo[] m_CompressedSections;

		public byte[] CompressFile(string filename)
		{
			m_FileStream = new FileStream(filename,FileMode.Open,FileAccess.Read);
			m_InputBuffer = new byte[m_FileStream.Length];
			m_FileStream.Read(m_InputBuffer,0,(int)m_FileStream.Length);
			// Rounds up to whole sections, so 70000 bytes gives 69999 / 32768 + 1 = 3. An empty
			// file still gets one section, of size 0.
			m_CompressedSections = new CompressedSectionInfo[(m_InputBuffer.Length - 1) / 32768 + 1]; 
			
			m_OutPosition = 0;


			byte[] outdata = new byte[(int)(m_FileStream.Length*1.5 + 256)];

						
			for (int i = 0; i < m_CompressedSections.Length; i++)
			{
				m_CompressedSections[i] = new CompressedSectionInfo();
				m_CompressedSections[i].UncompressedSize = Math.Min(32768,(m_InputBuffer.Length - 32768 * i));
			}

			for (int i = 0; i < m_CompressedSections.Length; i++)
			{
				// Locations count from the start of the data area, not from the start of the
				// returned array.
				m_CompressedSections[i].StartingLocation = m_OutPosition;
				m_CompressedSections[i].CompressedSize = CompressSection(outdata,i);
			}

			m_FileStream.Close();


			// Four bytes for the section count, plus 12 per section for the three ints written
			// below.
			byte[] complete = new byte[m_OutPosition + m_CompressedSections.Length*12 + 4];
			MemoryStream stream = new MemoryStream(complete);
			BinaryWriter writer = new BinaryWriter(stream);

			writer.Write(m_CompressedSections.Length);
			for (int i = 0; i < m_CompressedSections.Length; i++)
			{
				writer.Write(m_CompressedSections[i].CompressedSize);
				writer.Write(m_CompressedSections[i].UncompressedSize);
				writer.Write(m_CompressedSections[i].StartingLocation);
			}
			
			writer.Write(outdata,0,m_OutPosition - 1);
			writer.Close();

			return complete;
		}

		private int CompressSection(byte[] outdata, int sectionnumber)
		{
			m_InPosition = sectionnumber * 32768;
			int startingposition = m_OutPosition;
			
			PutFirstDNCC(outdata,ref m_OutPosition,m_CompressedSections[sectionnumber].UncompressedSize);

			int inbound = m_CompressedSections[sectionnumber].UncompressedSize + m_InPosition;
			for (int i = m_InPosition; i < inbound; i++)
			{
				outdata[m_OutPosition++] = m_InputBuffer[i];
			}

			outdata[m_OutPosition++] = 17;
			outdata[m_OutPosition++] = 0;
			outdata[m_OutPosition++] = 0;

			return m_OutPosition - startingposition;
		}

		private void PutFirstDNCC(byte[] outdata, ref int outposition, int datasize)
		{
			// Short runs fit in one byte as length + 17, so 238 gives 255; an empty run writes
			// nothing, as a lone 17 would be read as a match. Longer runs start with a zero byte.
			if (datasize < 239)
			{
				if (datasize > 0) outdata[outposition++] = (byte)(datasize + 17);
				return;
			}

			// For 32768 bytes this writes a zero, then one zero byte for each of the 128 times 255
			// comes off 32750, leaving 110 as the last byte.
			outdata[outposition++] = 0;
			datasize -= 18;

			while (datasize > 255)
			{
				outdata[outposition++] = 0;
				datasize -= 255;
			}

			outdata[outposition++] = (byte)datasize;
		}

	}
}
