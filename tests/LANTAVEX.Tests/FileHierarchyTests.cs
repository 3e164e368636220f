/*
 * Tests a file hierarchy kept as a JSON descriptor, main.stor, with its folders and files on disk
 * beside it. The tests edit a file in place, then close and reopen the hierarchy to check its
 * contents and read-only mode. They delete one entry and then the whole hierarchy, and copy a
 * hierarchy into another with Convert. They also check that Open refuses an unknown mode and a
 * descriptor whose folder has moved. Each hierarchy is closed before the same path is opened
 * again.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using LANTAVEX.IO.Hierarchy;
using LANTAVEX.IO.Hierarchy.Entries;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LANTAVEX.Tests
{
    public class FileHierarchyTests : TempFolder
    {
        private string MainPath => Path.Combine(Folder, "main.stor");

        /// <summary>
        /// The cast means the entry must be a file. Its whole content is decoded as ASCII.
        /// </summary>
        private static string Text(IEntry file) => Encoding.ASCII.GetString(((IFileEntry)file).ReadAll());

        private static void Write(IFileEntry file, string text) => file.Write(0, Encoding.ASCII.GetBytes(text));

        /// <summary>
        /// Builds data/a.bin holding "Hello" and b.txt holding "xyz" at the root.
        /// </summary>
        private CommonFileHierarchy CreateSample()
        {
            var hierarchy = FileHierarchy.Create<CommonFileHierarchy>(MainPath);
            Write(hierarchy.Root.CreateFolder("data").CreateFile("a.bin"), "Hello");
            Write(hierarchy.Root.CreateFile("b.txt"), "xyz");
            return hierarchy;
        }

        [Fact]
        public void FileContainer()
        {
            var hierarchy = CreateSample();
            var data = (IFolderEntry)hierarchy.Root.GetEntry("data");
            var file = (IFileEntry)hierarchy.GetEntry("data" + Entry.PathSeparator + "a.bin");
            // "Hello" becomes "H__ello" after the insert and "H__ello!" after the append. Writing
            // "J" at 0 overwrites the H, giving "J__ello!": 8 bytes, with "el" at offset 3.
            file.Insert(1, Encoding.ASCII.GetBytes("__"));
            file.Append(Encoding.ASCII.GetBytes("!"));
            file.Write(0, Encoding.ASCII.GetBytes("J"));
            var buffer = new byte[2];
            Assert.Equal(2, file.Read(3, buffer));
            Assert.Equal("el", Encoding.ASCII.GetString(buffer));
            Assert.Equal(8, file.Size);
            Assert.Same(data, file.Parent);
            Assert.False(data.IsEmpty);
            // A folder is listed before its contents, and paths use a backslash.
            Assert.Equal(new[] { "data", "data\\a.bin", "b.txt" }, hierarchy.GetAllEntries().Select(e => e.Path));
            // A second folder with an existing name is refused.
            Assert.Throws<Exception>(() => hierarchy.Root.CreateFolder("data"));
            hierarchy.Close();

            hierarchy = (CommonFileHierarchy)FileHierarchy.Open(MainPath, OpenMode.Read);
            // Entries of a hierarchy opened for reading carry Read mode themselves.
            Assert.Equal(OpenMode.Read, hierarchy.GetEntry("b.txt").Mode);
            Assert.Equal("J__ello!", Text(hierarchy.GetEntry("data\\a.bin")));
            Assert.Equal("xyz", Text(hierarchy.Root.GetEntry("b.txt")));
            hierarchy.Close();

            // A shorter descriptor leaves nothing of the longer one behind.
            hierarchy = (CommonFileHierarchy)FileHierarchy.Open(MainPath, OpenMode.ReadWrite);
            hierarchy.GetEntry("b.txt").Delete();
            hierarchy.Close();
            // After the delete, only the data folder is left in the root entries of the
            // descriptor.
            Assert.Single(JToken.Parse(File.ReadAllText(MainPath))["Root"]["Entries"]);

            // Deleting the hierarchy removes the descriptor and the data folder, leaving the temp
            // folder empty.
            FileHierarchy.Open(MainPath, OpenMode.ReadWrite).Delete();
            Assert.Empty(Directory.GetFileSystemEntries(Folder));
        }

        [Fact]
        public void ConvertCopiesEntriesIntoAnotherHierarchy()
        {
            var source = CreateSample();
            // The copy gets its own subfolder so its main.stor and data do not clash with the
            // source's.
            string destPath = Path.Combine(Directory.CreateDirectory(Path.Combine(Folder, "copy")).FullName, "main.stor");
            var dest = FileHierarchy.Create<CommonFileHierarchy>(destPath);
            source.Convert(dest);
            source.Close();
            dest.Close();

            dest = (CommonFileHierarchy)FileHierarchy.Open(destPath, OpenMode.Read);
            Assert.Equal(new[] { "data", "data\\a.bin", "b.txt" }, dest.GetAllEntries().Select(e => e.Path));
            Assert.Equal("Hello", Text(dest.GetEntry("data\\a.bin")));
            Assert.Equal("xyz", Text(dest.GetEntry("b.txt")));
            dest.Close();
        }

        [Fact]
        public void OpenRefusesUnknownModeAndMissingFolder()
        {
            CreateSample().Close();
            Assert.Throws<NotSupportedException>(() => FileHierarchy.Open(MainPath, (OpenMode)2));

            // With data moved away, the descriptor's folder entry no longer resolves, so opening
            // fails.
            Directory.Move(Path.Combine(Folder, "data"), Path.Combine(Folder, "moved"));
            Assert.Throws<Exception>(() => FileHierarchy.Open(MainPath, OpenMode.Read));
        }
    }
}
