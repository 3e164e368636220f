/*
 * Base for folder entries. It keeps the serialized list of child entries, finds children by name
 * and rejects duplicate names on Add. It passes Close and Delete on to its children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace LANTAVEX.IO.Hierarchy.Entries {
    public partial interface IFolderEntry : IEntry {
        bool IsEmpty { get; }
    }

    [DataContract]
    public abstract class FolderEntry : Entry, IFolderEntry {
        [DataMember] public List<IEntry> Entries { get; } = new List<IEntry>();

        public IEntry GetEntry(string name) {
            // Only direct children are searched. The result is the entry with that name, or null
            // if there is none.
            return Entries.Find(e => e.Name == name);
        }

        public bool IsEmpty => Entries.Count == 0;

        public abstract IFileEntry   CreateFile(string   fileName);
        public abstract IFolderEntry CreateFolder(string folderName);

        protected void Add(IEntry entry) {
            if(Entries.Exists(e => e.Name == entry.Name))
                throw new Exception($"Невозможно создать сущность с именем \"{entry.Name}\" в папке \"{Path}\"");

            Entries.Add(entry);
        }

        protected FolderEntry() : base() { }

        protected FolderEntry(string name, IFolderEntry parent, IFileHierarchy hierarchy) : base(name, parent, hierarchy) { }

        public override void Close() {
            foreach(IEntry entry in Entries)
                entry.Close();
        }

        public override void Delete() {
            base.Delete();

            // Children are deleted from the end. Each child's Delete removes it from this list, so
            // the loop ends once the list is empty.
            while(Entries.Count != 0)
                Entries.Last().Delete();
        }
    }
}
