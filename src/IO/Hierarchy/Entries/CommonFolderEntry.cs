/*
 * Maps a hierarchy folder entry to a directory under the hierarchy root. A new entry creates the
 * directory, and a restored entry checks that it exists. Child files and folders are created as
 * common entries and then registered with this folder.
 */
using System;
using System.IO;

namespace LANTAVEX.IO.Hierarchy.Entries {
    public class CommonFolderEntry : FolderEntry {
        private string FileSystemPath => System.IO.Path.Combine(((CommonFileHierarchy)Hierarchy).RootPath, base.Path);

        private CommonFolderEntry() : base() { }
        
        public CommonFolderEntry(string name, IFolderEntry parent, IFileHierarchy hierarchy) : base(name, parent, hierarchy) {
            Directory.CreateDirectory(FileSystemPath);
        }

        protected override void Initialize() {
            switch(Mode) {
                case OpenMode.Read:
                case OpenMode.ReadWrite:
                    // Both modes only check that the directory exists; a missing directory throws.
                    if(!Directory.Exists(FileSystemPath))
                        throw new Exception("Папка не найдена");
                    break;
                default: throw new NotSupportedException();
            }
        }

        public override IFileEntry CreateFile(string fileName) {
            // Constructing the child creates its file on disk. Add then lists the child under this
            // folder.
            CommonFileEntry entry = new CommonFileEntry(fileName, this, Hierarchy);
            Add(entry);
            return entry;
        }

        public override IFolderEntry CreateFolder(string folderName) {
            CommonFolderEntry entry = new CommonFolderEntry(folderName, this, Hierarchy);
            Add(entry);
            return entry;
        }
        
        public override void Delete() {
            base.Delete();
            // The root folder has no parent and an empty path, so only non-root folders remove a
            // directory. The non-recursive delete relies on FolderEntry.Delete having already
            // deleted every child.
            if (Parent != null) 
            {
                Directory.Delete(FileSystemPath);
            }
        }
    }
}
