/*
 * Represents a file hierarchy rooted at the folder that contains MainFilePath, with a
 * CommonFolderEntry as its root. The public constructor derives RootPath from the main file's
 * directory and creates the root. Initialize derives RootPath again, initializes the root, then
 * walks the nested entries depth-first, giving each one its parent folder, this hierarchy and the
 * current Mode. Convert copies the tree into another hierarchy's root, creating each folder before
 * copying into it and writing each file's full contents at offset zero.
 */
using System;
using System.IO;
using LANTAVEX.IO.Hierarchy.Entries;

namespace LANTAVEX.IO.Hierarchy
{
    /// <summary>
    /// Файловая иерархия, которая представляет файлы в виде реальных файлов
    /// </summary>
    public class CommonFileHierarchy : FileHierarchy
    {
        /// <summary>
        /// Полный путь к целевой папке MainFilePath
        /// </summary>
        public String RootPath { get; private set; }

        private CommonFileHierarchy() { }
        public CommonFileHierarchy(String mainFilePath) : base(mainFilePath)
        {
            RootPath = Path.GetDirectoryName(MainFilePath);
            Root = new CommonFolderEntry(null, null, this);
        }

        protected override void Initialize()
        {
            RootPath = Path.GetDirectoryName(MainFilePath);
            ((Entry)Root).Initialize(null, this, Mode);
            InitializeEntries(Root);
        }

        private void InitializeEntries(IFolderEntry folder)
        {
            foreach (IEntry entry in folder.Entries)
            {
                ((Entry)entry).Initialize(folder, this, Mode);
                // Only entries deriving from FolderEntry are descended into; any other entry is
                // initialized, but its children are not.
                FolderEntry subFolder = entry as FolderEntry;
                if (subFolder != null) 
                    InitializeEntries(subFolder);
            }
        }

        public override void Convert(IFileHierarchy destHierarchy)
        {
            Copy(Root, destHierarchy.Root);
        }

        /// <summary>
        /// Recreates each folder and file of source, with its name and bytes, in dest.
        /// </summary>
        private static void Copy(IFolderEntry source, IFolderEntry dest)
        {
            foreach (IEntry entry in source.Entries)
            {
                // Entries that are neither folders nor files are skipped.
                if (entry is IFolderEntry folder)
                    Copy(folder, dest.CreateFolder(folder.Name));
                else if (entry is IFileEntry file)
                    dest.CreateFile(file.Name).Write(0, file.ReadAll());
            }
        }
    }
}
