/*
 * Builds an archive from a directory tree through console prompts. Run gathers every file under
 * the root with CreateFileList, pairing each source path with an archive name, sorts both lists
 * together, and asks for the output name and whether to compress. It writes a four-byte
 * placeholder and a fixed header block, then each file's data, noting the offset and sizes of each
 * file. The data is either packed by UnCompressedFile or wrapped unshrunk by Compressor. The
 * directory follows the data, and its offset is written back over the placeholder at the start.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;

namespace MakeRFA
{
	/// <summary>
	/// RFAMaker: From the start, a class with a very bad name
	/// Makes .rfa's, often bad.
	/// </summary>
	class RFAMaker
	{
		string m_RootDir = "";
		string m_RFADir;
		string m_RFAName;
		FileStream m_RFAFile;
		ArrayList m_FileList;
		ArrayList m_RFAList;

		[STAThread]
		static void Main(string[] args)
		{
			RFAMaker mydude = new RFAMaker();
			mydude.Run();	
		}

		public void Run()
		{
			string response;

			// get root directory
			while (true)
			{
				Console.WriteLine("Enter the root directory to compress:");
				m_RootDir = Console.ReadLine();
				// Repeats until the entered path names an existing directory. The text is kept
				// exactly as typed, because CreateFileList cuts m_RootDir.Length characters from
				// every file path.
				if (Directory.Exists(m_RootDir)) break;
				else
				Console.WriteLine("Invalid directory");
			}

			Console.WriteLine("Enter base .rfa path:");
			m_RFADir = Console.ReadLine();

			m_FileList = new ArrayList();
			m_RFAList = new ArrayList();

			this.CreateFileList(m_RootDir);
			// The archive names are sorted and each source file moves with its name, so an entry
			// still pairs with its source file by index.
			object [] names = m_RFAList.ToArray();
			object [] files = m_FileList.ToArray();
			Array.Sort(names,files);
			m_RFAList = new ArrayList(names);
			m_FileList = new ArrayList(files);

			Console.WriteLine("Would you like to see a list of the .rfa directories that will be created? Y/N");
			response = Console.ReadLine();
			if (response.ToLower() == "y")
			{
				Console.WriteLine("The following directories will be added to the .rfa:");
				StringCollection temp = new StringCollection();
				foreach (string dir in m_RFAList)
				{
					// Each directory name is shown once, with slashes turned forward again, in the
					// order first seen in the sorted list.
					string dirname = Path.GetDirectoryName(dir).Replace('\\','/');
					if (!temp.Contains(dirname)) temp.Add(dirname);
				}
				
				foreach (string dir in temp)
				{
					Console.WriteLine(dir);
				}

				Console.WriteLine("Do you wish to continue? Y/N");
				response = Console.ReadLine();
				if (response.ToLower() != "y") return;
			}

			bool doit = false;
			while(!doit)
			{
				Console.WriteLine("Enter the name of the new .rfa");
				m_RFAName = Console.ReadLine();
				try
				{
					// FileMode.Create replaces any existing file, and any failure to open loops
					// back to the prompt.
					m_RFAFile = new FileStream(m_RFAName,FileMode.Create);
					doit = true;
				}
				catch
				{
					Console.WriteLine("Invalid filename for new .rfa");
				}
			}

			bool compress = false;
			Console.WriteLine("Would you like to compress the .rfa? (very slow) Y/N");
			response = Console.ReadLine();
			if (response.ToLower() == "y") compress = true;

			Console.WriteLine("Creating " + m_RFAName);
			BinaryWriter rfaworker = new BinaryWriter(m_RFAFile);
			
			byte [] junkbits = {0x01,0x00,0x00,0x00,0x64,0xa2,0xa7,0xcc,0x72,0x2e,0x1d,0x57,0x4a,
				0x7e,0xe8,0x0c,0x27,0x31,0x35,0x36,0xbd,0x7a,0x7c,0x37,0x6e,0x80,
				0x58,0x15,0xc0,0x05,0x96,0x36,0x0f,0x46,0x8b,0x68,0x7f,0x23,0xab,
				0x25,0x35,0x80,0x58,0x14,0xc7,0xeb,0xf8,0xd2,0xf0,0x7f,0x4a,0xf3,
				0x89,0x08,0xfa,0x44,0xb4,0x68,0x73,0x53,0x5b,0x39,0xf4,0x32,0xd9,
				0xb3,0xe6,0x77,0xf6,0xd0,0x6d,0x87,0x19,0xaf,0x3d,0x15,0xb9,0x36,
				0xaf,0xe5,0x15,0xfc,0x13,0xd6,0x25,0x66,0x48,0x1f,0xd0,0x10,0x8b,
				0xd9,0x5f,0x6e,0x8d,0xbe,0x32,0xb3,0xc8,0x30,0xb1,0xf1,0x12,0x7d,
				0x86,0x82,0x73,0x61,0x0a,0xa8,0x34,0xcc,0xfc,0x70,0x38,0xe6,0x79,
				0xdc,0x90,0x50,0x28,0x40,0x49,0xad,0xb6,0xed,0x88,0x62,0x82,0x0d,
				0xda,0x99,0x99,0xce,0xc5,0x8c,0xe4,0xc3,0xa3,0x00,0xa0,0x87,0xb0,
				0x0f,0x0f,0xa3,0x61,0x00,0x3c,0xc8,0x12,0x48};

			// Placeholder for the directory offset, filled in once the directory position is
			// known.
			rfaworker.Write(0);
			rfaworker.Write(junkbits);
	
			int entries = m_FileList.Count;
			RFAFileDirectory [] FileEntries = new RFAFileDirectory[entries];

			// write files
			for(int i = 0; i < entries; i++)
			{
				RFAFileDirectory rfadir = new RFAFileDirectory();
				FileInfo info = new FileInfo((string)m_FileList[i]);

				rfadir.FileName = (string)m_RFAList[i];
				rfadir.FileNameLength = rfadir.FileName.Length;
				rfadir.FileSize = (int)info.Length;
				// Absolute offset in the archive where this file's data begins.
				rfadir.FileLocation = (int)m_RFAFile.Position;
		
				if (compress)
				{
					Console.Write("Compressing {0}",m_RFAList[i]);
					FileStream incoming = new FileStream((string)m_FileList[i],FileMode.Open,FileAccess.Read);

					UnCompressedFile comp = new UnCompressedFile(incoming);
					comp.Compress();
					// Only CompressedSize bytes are valid, since OutputData is a larger scratch
					// buffer.
					rfaworker.Write(comp.OutputData,0,comp.CompressedSize);
					incoming.Close();
					
					rfadir.ArchiveSize = comp.CompressedSize;
					Console.WriteLine("");

				}
				else
				{
					// Without compression the file still goes through the section format, so the
					// archive layout is the same either way.
					Compressor cmp = new Compressor();
					byte [] buffer = cmp.CompressFile((string)m_FileList[i]);
					rfadir.ArchiveSize = buffer.Length;
					rfaworker.Write(buffer);
				}

				FileEntries[i] = rfadir;
			}

			int dirpos = (int)m_RFAFile.Position;

			rfaworker.Write(entries);

			// write file headers
			for (int i = 0; i < entries; i++)
			{
				FileEntries[i].WriteDirectoryEntry(rfaworker);
			}
			rfaworker.Write(0);

			// Seeks back to overwrite the zero placeholder with the directory offset.
			m_RFAFile.Position = 0;
			rfaworker.Write(dirpos);
			rfaworker.Close();

			Console.WriteLine("Created {0} with {1} entr{2}",m_RFAName,entries, (entries == 1?"y":"ies"));

			Console.ReadLine();
		}

		public void CreateFileList(string dir)
		{
			string [] files = Directory.GetFiles(dir);
			foreach (string file in files)
			{
				m_FileList.Add(file);
				// The archive name is the base path plus the file's path below the root, with
				// forward slashes. Root C:\data, base art and file C:\data\maps\a.con give
				// art/maps/a.con.
				m_RFAList.Add((m_RFADir + file.Substring(m_RootDir.Length)).Replace('\\','/'));
			}

			string [] subdirs = Directory.GetDirectories(dir);
			foreach (string subdir in subdirs)
			{
				CreateFileList(subdir);
			}

		}
	}
}
