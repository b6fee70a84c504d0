using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

// RFAMaker talks through the process-wide console, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MakeRFA.Tests
{
	public class ArchiveTests : IDisposable
	{
		readonly string m_OldFolder = Directory.GetCurrentDirectory();
		readonly string m_Folder = Directory.CreateTempSubdirectory("makerfa").FullName;
		readonly Dictionary<string, byte[]> m_Files = new Dictionary<string, byte[]>();

		public ArchiveTests()
		{
			Directory.SetCurrentDirectory(m_Folder);
			byte[] noise = new byte[2000];
			new Random(1).NextBytes(noise);
			// The root folder's name "in" stands again inside "b.bin".
			Add("in/objects/sub/b.bin", noise);
			Add("in/main.con", Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("run objects/sub/b.bin\n", 100))));
			Add("in/readme.txt", Encoding.ASCII.GetBytes("hello"));
		}

		void Add(string path, byte[] data)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, data);
			m_Files[path.Replace('\\', '/')] = data;
		}

		public void Dispose()
		{
			Directory.SetCurrentDirectory(m_OldFolder);
			Directory.Delete(m_Folder, true);
		}

		// Types the answers at the program's prompts and gives back what it printed.
		static string Run(string answers)
		{
			TextReader oldin = Console.In;
			TextWriter oldout = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetIn(new StringReader(answers));
			Console.SetOut(output);
			try { new RFAMaker().Run(); }
			finally
			{
				Console.SetIn(oldin);
				Console.SetOut(oldout);
			}
			return output.ToString();
		}

		static int Count(string output, string line)
		{
			return output.Split('\n').Count(l => l.Trim() == line);
		}

		[Theory]
		[InlineData("N")]
		[InlineData("Y")]
		public void ArchiveHoldsEveryFileUnderTheBasePath(string compress)
		{
			// "\" is a plain name character here: the archive name has "/" in its place, which
			// sorts before "sub" where the file's path sorts after "objects/sub".
			Add("in/objects\\a.txt", Encoding.ASCII.GetBytes("set a"));
			Run("in\nmod\nN\nout.rfa\n" + compress + "\n\n");
			byte[] rfa = File.ReadAllBytes("out.rfa");
			int pos = BitConverter.ToInt32(rfa, 0);
			Assert.Equal(m_Files.Count, BitConverter.ToInt32(rfa, pos));
			pos += 4;
			// File data starts after the offset and the fixed header bytes, one file after another.
			int location = 156;
			List<string> names = new List<string>();
			for (int i = 0; i < m_Files.Count; i++)
			{
				int length = BitConverter.ToInt32(rfa, pos);
				string name = Encoding.ASCII.GetString(rfa, pos + 4, length);
				pos += 4 + length;
				int archivesize = BitConverter.ToInt32(rfa, pos);
				names.Add(name);
				Assert.Equal(location, BitConverter.ToInt32(rfa, pos + 8));

				byte[] source = m_Files["in" + name.Substring(3)];
				Assert.Equal(source.Length, BitConverter.ToInt32(rfa, pos + 4));
				Assert.Equal(source, Sections.Decode(rfa.Skip(location).Take(archivesize).ToArray()));
				if (compress == "Y" && name.EndsWith(".con")) Assert.True(archivesize < source.Length);
				location += archivesize;
				pos += 24;
			}
			Assert.Equal(new[] { "mod/main.con", "mod/objects/a.txt", "mod/objects/sub/b.bin", "mod/readme.txt" }, names.OrderBy(n => n, StringComparer.Ordinal));
			Assert.Equal(location, BitConverter.ToInt32(rfa, 0));
			Assert.Equal(rfa.Length, pos + 4);
		}

		[Fact]
		public void PreviewListsEachFolderOnceAndNoStops()
		{
			string output = Run("in\nmod\nY\nN\n");
			string listed = output.Split("will be added to the .rfa:")[1].Split("Do you wish to continue?")[0];
			Assert.Equal(new[] { "mod", "mod/objects/sub" }, listed.Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries));
			Assert.Equal(0, Count(output, "Enter the name of the new .rfa"));
			Assert.Equal(new[] { "in" }, Directory.GetFileSystemEntries(".").Select(Path.GetFileName));
		}

		[Fact]
		public void MissingRootAndUncreatableArchiveAreAskedAgain()
		{
			string output = Run("nowhere\nin\nmod\nN\nnowhere/out.rfa\nout.rfa\nN\n\n");
			Assert.Equal(1, Count(output, "Invalid directory"));
			Assert.Equal(2, Count(output, "Enter the root directory to compress:"));
			Assert.Equal(1, Count(output, "Invalid filename for new .rfa"));
			Assert.Equal(2, Count(output, "Enter the name of the new .rfa"));
			Assert.True(File.Exists("out.rfa"));
		}
	}
}
