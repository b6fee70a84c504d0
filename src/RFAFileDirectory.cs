/*
 * Writes one directory entry: the name length, the name as raw ASCII bytes, the packed size, the
 * original size, the data offset, then two fixed values. The caller sets FileNameLength to match
 * the name.
 */
using System.Text;
using System.IO;

namespace MakeRFA
{
	public class RFAFileDirectory
	{
		public int FileNameLength;
		public string FileName;
		public int ArchiveSize;
		public int FileSize;
		public int FileLocation;

		public void WriteDirectoryEntry(BinaryWriter writer)
		{
			writer.Write(this.FileNameLength);
			byte[] bigbuffer = Encoding.ASCII.GetBytes(this.FileName);
			writer.Write(bigbuffer);
			writer.Write(this.ArchiveSize);
			writer.Write(this.FileSize);
			writer.Write(this.FileLocation);
			writer.Write(1253856);
			writer.Write(0L); // unknown value
		}
	}
}
