using System;
using System.Text;
using System.IO;
using System.Collections;

namespace MakeRFA
{
	public partial class UnCompressedFile
	{
		public StringBuilder CompressionInfo = new StringBuilder();

		int m_InDataLength;
		byte [] m_InData;
		int m_InPosition;
		byte [] m_OutData;
		int m_OutPosition;
		SectionHeader m_Header;
		int m_CurrentSection;
		
		public byte [] OutputData
		{
			get { return m_OutData; }
		}

		public int CompressedSize
		{
			get { return m_OutPosition; }
		}

		public UnCompressedFile(Stream instream)
		{
			m_InDataLength = (int)instream.Length;
			m_InData = new byte[m_InDataLength];
			instream.Read(m_InData,0,m_InDataLength);
			m_Header = new SectionHeader(m_InDataLength);
		}

		public void Compress()
		{
			// The output holds the input plus one sixteenth plus 64 bytes, to leave room for codes
			// and the header.
			m_OutData = new byte[m_InDataLength + (m_InDataLength >> 4) + 64];
			// Data starts after the header space; the header itself is written into that space
			// once all section sizes are known.
			m_OutPosition = m_Header.Size;
			m_InPosition = 0;
			
			m_CurrentSection = 0;
			while (m_CurrentSection < m_Header.NumberOfSections)
			{
				// Section locations are counted from the end of the header, not from the start of
				// the buffer.
				m_Header[m_CurrentSection].Location = m_OutPosition - m_Header.Size;
				Console.Write('.');
				m_Header[m_CurrentSection].CompressedSize = this.CompressSection();
				m_CurrentSection++; 
			}
			
			// Write header into array.
			MemoryStream writestream = new MemoryStream(m_OutData,0,m_OutData.Length);
			BinaryWriter writer = new BinaryWriter(writestream);
			m_Header.WriteHeader(writer);
			writer.Close();
		}

		private class SectionHeader
		{

			SectionInfo [] m_Sections;
			int m_NumSections;

			public SectionHeader(int filesize)
			{

				// calculate number of sections.
				m_NumSections = (filesize - 1) / 32768 + 1;
				
				// populate header.
				m_Sections = new SectionInfo[m_NumSections];
				for (int i = 0; i < m_NumSections; i++)
					m_Sections[i] = new SectionInfo();
				
				// Only the last section gets a size other than the default 32768.
				m_Sections[m_NumSections - 1].UnCompressedSize = filesize - 32768 * (m_NumSections - 1);

			}

			public void WriteHeader(BinaryWriter writer)
			{
				writer.Write(m_NumSections);
				for (int i = 0; i < m_NumSections; i++)
				{
					// write compressed size
					writer.Write(m_Sections[i].CompressedSize);
					
					// write uncompressed size
					writer.Write(m_Sections[i].UnCompressedSize);
					
					// write location
					writer.Write(m_Sections[i].Location);
				}
			}

			public SectionInfo this[int sectionnumber]
			{
				get { return m_Sections[sectionnumber]; }
			}

			public int Size
			{
				get { return (m_NumSections * 12 + 4); }
			}

			public int NumberOfSections
			{
				get { return m_NumSections; }
			}

		}

		private class SectionInfo
		{
			public int CompressedSize;
			public int UnCompressedSize = 32768;
			public int Location;
		}

		private partial class CompressionCode
		{
			public int Length;
			public int Offset;
			public int DNCC;

			public void WriteBytes(byte [] outdata, ref int outpos, int priordncc)
			{
				if (this.Length == 2)
				{
					// Two-byte matches store offset - 1 in ten bits across the two bytes.
					this.Offset--;
					
					outdata[outpos] = (byte)( (this.Offset & 0x3) << 2);
					outdata[outpos + 1] = (byte)((this.Offset & 0x3fc) >> 2);
					WriteDNCC(outdata,ref outpos,this.DNCC);
					return;
				}
			
				if (this.Offset > 2048 || this.Length > 8)
				{
					// A length-3 match 2049 to 3072 back can use the short form, with offset - 2049
					// in ten bits, but only after a literal run longer than 3.
					if (this.Length == 3 && priordncc > 3 && this.Offset < 3073)
					{
						this.Offset -= 2049;
						
						outdata[outpos] = (byte)( (this.Offset & 0x3) << 2);
						outdata[outpos + 1] = (byte)((this.Offset & 0x3fc) >> 2);
						WriteDNCC(outdata,ref outpos,this.DNCC);
						return;
					}

					// Offsets up to 16384 use a length marker of 32 plus length - 2; when that
					// does not fit, zero bytes carry each extra 255.
					if (this.Offset <= 16384) 
					{
						this.Length -= 2;
						if (this.Length < 32) outdata[outpos++] = (byte)(this.Length | 32);
						else
						{
							outdata[outpos++] = 32;
							this.Length -= 31;
							while (this.Length > 255) 
							{
								outdata[outpos++] = 0;
								this.Length -= 255;
							}
							outdata[outpos++] = (byte)this.Length;
						}
						this.Offset--;
						outdata[outpos] = (byte)((this.Offset & 0x3f) << 2);
						outdata[outpos + 1] = (byte)((this.Offset & 0x3fc0) >> 6);
						WriteDNCC(outdata,ref outpos,this.DNCC);
						return;
					}
				
					// Longer offsets use a length marker of 16 plus length - 2 and store offset -
					// 16384.
					this.Length -= 2;
					if (this.Length < 8) outdata[outpos++] = (byte)(this.Length | 16);
					else
					{
						this.Length -= 7;
						while (this.Length > 255)
						{
							outdata[outpos++] = 0;
							this.Length -= 255;
						}
						outdata[outpos++] = (byte)this.Length;
					}
					this.Offset -= 16384;
					outdata[outpos] = (byte)((this.Offset & 0x3f) << 2);
					outdata[outpos + 1] = (byte)((this.Offset & 0x3fc0) >> 6);
					WriteDNCC(outdata,ref outpos,this.DNCC);
					return;
				}
				this.Offset--;
				// Close matches of length up to 8 and offset up to 2048 fit in two bytes: length -
				// 1 in the top three bits and offset - 1 in eleven bits.
				outdata[outpos] = (byte)((this.Length - 1) << 5 | ((this.Offset & 0x7) << 2));
				outdata[outpos + 1] = (byte)((this.Offset & 0x7f8) >> 3);
				WriteDNCC(outdata,ref outpos,this.DNCC);
			}
		}
		
		private int CompressSection()
		{

			int startingposition = m_OutPosition;
			int sectionstart = m_CurrentSection * 32768;
			int inbound = m_InPosition + m_Header[m_CurrentSection].UnCompressedSize;
			int maxoffset = 0;
			
			// the control codes.  Start with a first, quick, and simple CC.
			ArrayList CompressionControls = new ArrayList();
			CompressionControls.Add(new CompressionCode());
			
			// a swap variable for the start of the last literal.
			int startofnewdata = m_InPosition;

			while (m_InPosition < inbound)
			{

				// default is that we are not compressable.
				int comp = 1;
				maxoffset = 0;

				// checking 16K of data
				// we scan backwards from the current position
				for (int i = m_InPosition - 1; i >= Math.Max(sectionstart,m_InPosition-16384); i--)
				{
					// reset counter.
					int j = i;
					int k = m_InPosition;
					int mycomp=0;

					// count the number of successive equal bytes
					while (m_InData[j++] == m_InData[k++])
					{
						mycomp++;
						// if we get more than 2K or get to the end of the section stop counting.
						// 2K is an arbitrary number that someone in the past ran tests on and found to work.
						//
						// if the distance is too great we need 2 more bytes than we would normally
						// so we have to be more picky.
						if (mycomp > 2048 || k == inbound) break;	
					}
					
					// if we gained more than what we already had store it.
					if (mycomp > comp) 
					{
						comp = mycomp;
						maxoffset = i;
					}
				}

				// literallength is the total number of bytes that slide into outdata
				// without compression.
				int literallength = m_InPosition - startofnewdata;
				
				// if there is no compression then increment input stream one and data will be put
				// into the outdata stream at some point.
				if (comp == 1) 
				{
					m_InPosition++;
					continue;
				}

				// if we are compressed by 2 but the offset was a long way back it will be faster to
				// not compress at all.  2 byte compression can be a bit of a hit or miss operation
				// sometimes.
				if (m_InPosition - maxoffset > 1024 && comp == 2)
				{
					m_InPosition++;
					continue;
				}

				// unless we have a very small literallength we can ignore comp == 2, it just doesn't pay.
				if (literallength > 3 || literallength < 1)
					if (comp == 2) 
					{
						m_InPosition++;
						continue;
					}

				// record literal string length in currentCC .
				CompressionCode currentCC = (CompressionCode)CompressionControls[CompressionControls.Count - 1];
			
				// store the literal string length for this one
				currentCC.DNCC = literallength;

				// new CC.
				CompressionCode newCC = new CompressionCode();
				
				// store our match string length
				newCC.Length = comp;
				
				// store the offset
				newCC.Offset = m_InPosition - maxoffset;

				// store it.
				CompressionControls.Add(newCC);

				// increment our input pointer past this compressed match
				m_InPosition += comp;

				// The next literal run starts right after the match.
				startofnewdata = m_InPosition;
			}

			// record the final literal length.
			((CompressionCode)CompressionControls[CompressionControls.Count - 1]).DNCC = m_InPosition - startofnewdata;

			int mylength = ((CompressionCode)CompressionControls[0]).DNCC;

			// The first literal run gets its length code before its bytes, in the same form as
			// Compressor uses; an empty file's run gets none.
			if (mylength < 239)
			{
				if (mylength > 0) m_OutData[m_OutPosition++] = (byte)(mylength + 17);
			}
			else
			{
				m_OutData[m_OutPosition++] = 0;
				mylength -= 18;
				while (mylength > 255) 
				{
					m_OutData[m_OutPosition++] = 0;
					mylength -= 255;
				}
				m_OutData[m_OutPosition++] = (byte)mylength;
			}

			// The input is read a second time from the section start to copy literals and step
			// over matches in order.
			m_InPosition = sectionstart;
			mylength = ((CompressionCode)CompressionControls[0]).DNCC;
			
			// put the first literal
			int spot = m_OutPosition + mylength;
			while (m_OutPosition < spot)
			{
				m_OutData[m_OutPosition++] = m_InData[m_InPosition++];
			}

			CompressionCode cc1 = (CompressionCode)CompressionControls[0];
			for (int i = 1; i < CompressionControls.Count; i++)
			{
				// prior
				CompressionCode prior = cc1;
				// current
				cc1 = (CompressionCode)CompressionControls[i];
				
				CompressionInfo.AppendFormat("{0,5} - L: {1,5} O: {2,6} D: {3,5}$",i,cc1.Length,cc1.Offset,cc1.DNCC);

				// jump our input stream past the compressed match.
				m_InPosition += cc1.Length;

				// write bytes out
				cc1.WriteBytes(m_OutData,ref m_OutPosition,prior.DNCC);  // gotta know prior literal length

				// put the dncc bytes
				spot = m_OutPosition + cc1.DNCC;
				while (m_OutPosition < spot)
				{
					m_OutData[m_OutPosition++] = m_InData[m_InPosition++];
				}

			}

			// everything is done, what a relief.  Terminator codes!
			m_OutData[m_OutPosition++] = 17;
			m_OutData[m_OutPosition++] = 0;
			m_OutData[m_OutPosition++] = 0;

			return (m_OutPosition - startingposition);
		}

	}
}
