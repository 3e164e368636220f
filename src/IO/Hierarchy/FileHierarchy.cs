/*
 * Base for a file hierarchy whose root folder tree is stored as JSON in a main file. Open
 * deserializes that file, reopens it in the requested mode and then runs the subclass Initialize.
 * Create calls a subclass constructor that takes the main file path and creates the file. Close
 * closes every entry and, in ReadWrite mode, writes the current tree back over the main file.
 * GetEntry walks the tree depth first and matches full paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using LANTAVEX.IO.Hierarchy.Entries;

namespace LANTAVEX.IO.Hierarchy {
    [DataContract]
    public abstract class FileHierarchy : IFileHierarchy {
        protected FileStream MainStream;

        protected abstract void Initialize();
        public abstract void Convert(IFileHierarchy destHierarchy);

        [DataMember] public IFolderEntry Root { get; protected set; }

        public string MainFilePath { get; private set; }
        public OpenMode Mode { get; private set; }

        public static FileHierarchy Open(string mainFilePath, OpenMode mode) {
            switch (mode) {
                case OpenMode.Read:
                case OpenMode.ReadWrite:
                    // The layout is read from the path before MainStream exists; Initialize opens
                    // the stream afterwards.
                    FileHierarchy fileHierarchy = (FileHierarchy) JsonHelper.Deserialize(mainFilePath);
                    fileHierarchy.Initialize(mainFilePath, mode);
                    return fileHierarchy;
                default: throw new NotSupportedException();
            }
        }

        public static T Create<T>(string mainFilePath) where T : FileHierarchy {
            // T needs a public constructor that takes only the main file path, or Activator
            // throws.
            return (T) Activator.CreateInstance(typeof(T), mainFilePath);
        }

        protected FileHierarchy() {
        }

        protected FileHierarchy(string mainFilePath) {
            MainFilePath = mainFilePath;
            Mode = OpenMode.ReadWrite;

            // FileMode.Create truncates any existing main file at this path.
            MainStream = File.Open(MainFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
        }

        private void Initialize(string mainFilePath, OpenMode mode) {
            MainFilePath = mainFilePath;
            Mode = mode;

            switch (Mode) {
                case OpenMode.Read:
                    MainStream = File.Open(MainFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    break;
                case OpenMode.ReadWrite:
                    MainStream = File.Open(MainFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                    break;
                default: throw new NotSupportedException();
            }

            Initialize();
        }

        public virtual void Close() {
            Root.Close();
            
            switch (Mode) {
                case OpenMode.ReadWrite:
                    // The layout is written from the stream's current position, and SetLength then
                    // trims the file to the layout's length. For example, a 300-byte layout
                    // written over a 500-byte file leaves 300 bytes with no stale tail.
                    byte[] bytes = JsonHelper.Serialize(this);
                    MainStream.Write(bytes, 0, bytes.Length);
                    MainStream.SetLength(bytes.Length);
                    break;
            }
            
            MainStream.Close();
        }

        public virtual void Delete() {
            // Closing first writes the layout and releases every stream, so the entries and the
            // main file can then be removed.
            Close();
            Root.Delete();
            File.Delete(MainFilePath);
        }

        public IEntry GetEntry(string path) {
            // This is a linear search over every entry. The root itself is never enumerated, so an
            // empty path returns null.
            foreach(IEntry entry in GetAllEntries())
                if(entry.Path == path)
                    return entry;
            return null;
        }
        
        public IEnumerable<IEntry> GetAllEntries() {
            foreach(IEntry entry in GetAllEntries(Root))
                yield return entry;
        }
        
        private IEnumerable<IEntry> GetAllEntries(IFolderEntry folder) {
            // The walk is pre-order: each entry is yielded before its descendants.
            foreach(IEntry entry in folder.Entries) {
                yield return entry;
                if(entry is IFolderEntry childFolder)
                    foreach(IEntry childEntry in GetAllEntries(childFolder))
                        yield return childEntry;
            }
        }
    }
}
